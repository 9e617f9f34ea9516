/*
 * Implements script-callable query functions. Each one reads its arguments from a CustomFunction
 * evaluated against a Context, looks up a game model (characters, social contacts, items, recipes,
 * the battle grid and entities, map entities and regions), and writes the answer into a
 * FunctionReturnData taken from GetReturnData. Argument results are read first and then handed to
 * RecycleReturnData, so no value is taken from them after that call. List results are drawn from
 * the Context's list getters and are returned even when empty. The "Matching" functions filter
 * candidates with a predicate argument: before evaluating it they store each candidate in a
 * Context slot, and they remove that slot once the loop ends.
 */
using UnityEngine;

using System.Collections.Generic;

public partial class FunctionModel : ModelBase<FunctionModel>, IModel
{
	/// <summary>
	/// Takes a string info ID, not a numeric character ID. The name is set only when the info
	/// exists, so an unknown ID leaves ObjectValue as GetReturnData supplied it.
	/// </summary>
	FunctionReturnData GetCharacterInfoName(CustomFunction function, Context context)
	{
		var retData = GetReturnData();
		var infoID = GetArgObjectValue<string>(function, 0, context);
		var info = CharacterModel.Instance.GetChrInfoByID(infoID);
		if (info != null) {
			retData.ObjectValue = info.GetName();
		}
		return retData;
	}

	FunctionReturnData GetCharacterNickname(CustomFunction function, Context context)
	{
		// The evaluated argument's own return data becomes the result, so IntValue still holds the
		// character ID while ObjectValue is replaced by the nickname, or by an empty string when
		// no character matches.
		var retData = function.GetArg(0).GetValue(context);

		var chr = CharacterModel.Instance.GetChrByID(retData.IntValue);
		if (chr != null)
		{
			retData.ObjectValue = chr.GetNickname();
		}
		else
		{
			retData.ObjectValue = string.Empty;
		}
		return retData;
	}

	FunctionReturnData GetCharacterTitle(CustomFunction function, Context context)
	{
		// Same pattern as GetCharacterNickname: the ID argument's return data is reused, and
		// ObjectValue becomes the title or an empty string.
		var retData = function.GetArg(0).GetValue(context);

		var chr = CharacterModel.Instance.GetChrByID(retData.IntValue);
		if (chr != null)
		{
			retData.ObjectValue = chr.GetTitle();
		}
		else
		{
			retData.ObjectValue = string.Empty;
		}
		return retData;
	}

	FunctionReturnData GetMapEntityName(CustomFunction function, Context context)
	{
		// The argument is read as a string entity ID through ObjectValue, which is then
		// overwritten with the entity's name, or with an empty string when lookup fails.
		var retData = function.GetArg(0).GetValue(context);

		var data = MapEntityModel.Instance.GetEntityData(retData.ObjectValue as string);
		if (data != null)
		{
			retData.ObjectValue = data.GetName();
		}
		else
		{
			retData.ObjectValue = string.Empty;
		}
		return retData;
	}

	/// <summary>
	/// Needs no arguments and reads the leader's surname straight from the school model's user
	/// data.
	/// </summary>
	FunctionReturnData GetLeaderSurName(CustomFunction function, Context context)
	{
		var retData = GetReturnData();
		retData.ObjectValue = SchoolModel.Instance.mUserData.LeaderSurname;
		return retData;
	}

	FunctionReturnData GetLeaderPersonalName(CustomFunction function, Context context)
	{
		var retData = GetReturnData();
		retData.ObjectValue = SchoolModel.Instance.mUserData.LeaderPersonalName;
		return retData;
	}

	FunctionReturnData GetCharacterRank(CustomFunction function, Context context)
	{
		var retData = GetReturnData();
		// The character is looked up before the ID argument is recycled, because the lookup reads
		// IntValue from it. An unknown ID gives rank 0.
		var chrID_retData = function.GetArg(0).GetValue(context);
		var chr = CharacterModel.Instance.GetChrByID(chrID_retData.IntValue);
		RecycleReturnData(chrID_retData);

		if (chr != null)
		{
			retData.IntValue = chr.GetRank();
		}
		else
		{
			retData.IntValue = 0;
		}
		return retData;
	}

	FunctionReturnData GetCharacterSocialDeadRelativeCount(CustomFunction function, Context context)
	{
		var retData = GetReturnData();
		var chrID_retData = function.GetArg(0).GetValue(context);
		var chr = CharacterModel.Instance.GetChrByID(chrID_retData.IntValue);
		RecycleReturnData(chrID_retData);

		// IntValue is written only when the character exists and the social data has a
		// DeceasedRelatives collection; otherwise it stays as GetReturnData supplied it.
		if (chr != null)
		{
			// The social data is not null-checked, so GetSocialData is expected to return an
			// object for any existing character.
			var chrSocialData = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(chr.ID);
			if (chrSocialData.DeceasedRelatives != null)
			{
				retData.IntValue = chrSocialData.DeceasedRelatives.Count;
			}
		}
		return retData;
	}

	FunctionReturnData GetCharacterSocialHatredCount(CustomFunction function, Context context)
	{
		var retData = GetReturnData();
		var chrID_retData = function.GetArg(0).GetValue(context);
		var chr = CharacterModel.Instance.GetChrByID(chrID_retData.IntValue);
		RecycleReturnData(chrID_retData);

		if (chr != null)
		{
			// Counts other characters who hold hatred toward this one, not whom this one hates.
			// Example: if A's and B's social data report hatred above 0 toward C and D's reports
			// 0, the result for C is 2.
			var hatredCount = 0;
			foreach (var pair in SingletonMonoBehaviour<SocialContactModel>.Instance.mUserData.ChrSocialMap)
			{
				// Skips the character's own entry so that self-hatred never counts.
				if (pair.Key == chr.ID)
				{
					continue;
				}
				if (pair.Value.GetHatred(chr.ID) > 0)
				{
					hatredCount += 1;
				}
			}
			retData.IntValue = hatredCount;
		}
		return retData;
	}

	FunctionReturnData GetCharacterSocialRelativeCount(CustomFunction function, Context context)
	{
		var retData = GetReturnData();
		var chrID_retData = function.GetArg(0).GetValue(context);
		var chr = CharacterModel.Instance.GetChrByID(chrID_retData.IntValue);
		RecycleReturnData(chrID_retData);

		if (chr != null)
		{
			var relativeCount = 0;
			var chrSocialData = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(chr.ID);
			// Each entry in RelationMap is keyed by another character's ID. Entries whose
			// character no longer resolves are skipped.
			foreach (var pair in chrSocialData.RelationMap)
			{
				var otherChr = CharacterModel.Instance.GetChrByID(pair.Key);
				if (otherChr == null)
				{
					continue;
				}
				var relation = pair.Value;
				// Only the first relation in each list decides the entry. Empty or null lists add
				// nothing.
				if (relation.RelationList != null && relation.RelationList.Count > 0)
				{
					var mainRelation = relation.RelationList[0];
					// Entries whose first relation is "b" or "g" are left out of the count, and
					// every other non-empty relation counts once.
					if (mainRelation == "b" || mainRelation == "g")
					{
						continue;
					}
					relativeCount += 1;
				}
			}
			retData.IntValue = relativeCount;
		}
		return retData;
	}

	FunctionReturnData GetCharacterGeneration(CustomFunction function, Context context)
	{
		var retData = GetReturnData();
		var chrID_retData = function.GetArg(0).GetValue(context);
		var chr = CharacterModel.Instance.GetChrByID(chrID_retData.IntValue);
		RecycleReturnData(chrID_retData);

		if (chr != null)
		{
			// Returns the character's Gen value, or 0 for an unknown ID.
			retData.IntValue = chr.Gen;
		}
		else
		{
			retData.IntValue = 0;
		}
		return retData;
	}

	FunctionReturnData GetItemName(CustomFunction function, Context context)
	{
		var retData = GetReturnData();
		var itemID_retData = function.GetArg(0).GetValue(context);
		// The item ID is a string read through ObjectValue, and it is captured before the argument
		// data is recycled.
		var itemID = itemID_retData.ObjectValue as string;
		RecycleReturnData(itemID_retData);

		if (ItemModel.Instance.TryGetItemInfo(itemID, out ItemInfo info))
		{
			retData.ObjectValue = info.GetText("Name");
		}
		else
		{
			retData.ObjectValue = string.Empty;
		}
		return retData;
	}

	FunctionReturnData GetItemDataName(CustomFunction function, Context context)
	{
		var retData = GetReturnData();
		var itemID_retData = function.GetArg(0).GetValue(context);
		// Unlike GetItemName, this looks up item data by an integer ID and uses the data object's
		// own GetName.
		var data = ItemModel.Instance.GetItemDataByID(itemID_retData.IntValue);
		RecycleReturnData(itemID_retData);

		if (data != null)
		{
			retData.ObjectValue = data.GetName();
		}
		else
		{
			retData.ObjectValue = string.Empty;
		}
		return retData;
	}

	FunctionReturnData GetItemInfoAvailableTimes(CustomFunction function, Context context)
	{
		var retData = GetReturnData();
		var infoID = GetArgObjectValue<string>(function, 0, context);
		// IntValue is set only when the info exists, so a missing info ID leaves it untouched.
		if (ItemModel.Instance.TryGetItemInfo(infoID, out ItemInfo info))
		{
			retData.IntValue = info.GetProperty(ItemProperty.AvailableTimes);
		}
		return retData;
	}

	FunctionReturnData GetItemInfoMaxStack(CustomFunction function, Context context)
	{
		var retData = GetReturnData();
		var infoID = GetArgObjectValue<string>(function, 0, context);
		if (ItemModel.Instance.TryGetItemInfo(infoID, out ItemInfo info))
		{
			retData.IntValue = info.MaxStack;
		}
		return retData;
	}

	FunctionReturnData GetImpression(CustomFunction function, Context context)
	{
		var retData = GetReturnData();
		// One local holds the first argument's data and is then reused for the second; each ID is
		// copied out before its data is recycled.
		var arg1_retData = function.GetArg(0).GetValue(context);
		var chrID = arg1_retData.IntValue;
		RecycleReturnData(arg1_retData);
		arg1_retData = function.GetArg(1).GetValue(context);
		var otherID = arg1_retData.IntValue;
		RecycleReturnData(arg1_retData);

		// The social data of the first character is queried about the second, so swapping the two
		// arguments can give a different impression.
		var socialData = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(chrID);
		retData.IntValue = socialData.GetImpression(otherID);
		return retData;
	}

	FunctionReturnData GetHatred(CustomFunction function, Context context)
	{
		var retData = GetReturnData();
		var arg1_retData = function.GetArg(0).GetValue(context);
		var chrID = arg1_retData.IntValue;
		RecycleReturnData(arg1_retData);
		arg1_retData = function.GetArg(1).GetValue(context);
		var otherID = arg1_retData.IntValue;
		RecycleReturnData(arg1_retData);

		// Direction matters in the same way as in GetImpression: the result is the hatred the
		// first character's data holds toward the second.
		var socialData = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(chrID);
		retData.IntValue = socialData.GetHatred(otherID);
		return retData;
	}

	FunctionReturnData GetCharacterAlliance(CustomFunction function, Context context)
	{
		var retData = GetReturnData();
		var uniqueID_retData = function.GetArg(0).GetValue(context);
		var chr = CharacterModel.Instance.GetChrByID(uniqueID_retData.IntValue);
		RecycleReturnData(uniqueID_retData);

		if (chr != null)
		{
			// Alliance is returned as an object value; an unknown character yields an empty
			// string.
			retData.ObjectValue = chr.Alliance;
		}
		else
		{
			retData.ObjectValue = string.Empty;
		}
		return retData;
	}

	FunctionReturnData GetCharacterTotalEquipWeight(CustomFunction function, Context context)
	{
		var retData = GetReturnData();
		var chrID_retData = function.GetArg(0).GetValue(context);
		var chr = CharacterModel.Instance.GetChrByID(chrID_retData.IntValue);
		RecycleReturnData(chrID_retData);

		if (chr != null)
		{
			retData.IntValue = chr.GetTotalEquipWeight();
		}
		return retData;
	}

	FunctionReturnData GetCharacterPotential(CustomFunction function, Context context)
	{
		var retData = GetReturnData();
		var chrID_retData = function.GetArg(0).GetValue(context);
		var chr = CharacterModel.Instance.GetChrByID(chrID_retData.IntValue);
		RecycleReturnData(chrID_retData);

		if (chr != null)
		{
			// Potential is cast to int, so any fractional part is dropped toward zero.
			retData.IntValue = (int)chr.Potential;
		}
		return retData;
	}

	FunctionReturnData GetCharacterZhenqi(CustomFunction function, Context context)
	{
		var retData = GetReturnData();
		var chrID_retData = function.GetArg(0).GetValue(context);
		var chr = CharacterModel.Instance.GetChrByID(chrID_retData.IntValue);
		RecycleReturnData(chrID_retData);

		if (chr != null)
		{
			// Zhenqi comes from the channel model keyed by character ID rather than from the
			// character itself, and it is truncated to int.
			var channelRootData = ChannelModel.Instance.GetChannelRootData(chr.ID);
			retData.IntValue = (int)channelRootData.Zhenqi;
		}
		return retData;
	}

	FunctionReturnData GetPlayerCharacterList(CustomFunction function, Context context)
	{
		var retData = GetReturnData();
		var list = context.GetIntList();
		// Copies the IDs into a context-supplied list, so callers receive their own list rather
		// than the model's stored list.
		list.AddRange(CharacterModel.Instance.mUserData.PlayerChrIDList);
		retData.ObjectValue = list;
		return retData;
	}

	FunctionReturnData GetBattleCellNeighbour(CustomFunction function, Context context)
	{
		var retData = GetReturnData();
		var ret = context.GetIntList();
		// Yields an empty list when the cell ID is unknown or the distance is 0 or negative.
		var argID = GetArgIntValue(function, 0, context);
		if (BattleManager.Instance.mGrid.TryGetCell(argID, out BattleGridCell cell))
		{
			var distance = GetArgIntValue(function, 1, context);
			if (distance > 0)
			{
				// Passes 1 and distance as the bounds. Example: distance 2 requests the range from
				// 1 to 2 around the cell's axial position.
				BattleManager.Instance.mGrid.FetchGridIDsInRange(cell.AxialPos, 1, distance, ret);
			}
		}

		retData.ObjectValue = ret;
		return retData;
	}

	FunctionReturnData GetBattleCellNeighbourAvailable(CustomFunction function, Context context)
	{
		var retData = GetReturnData();
		var ret = context.GetIntList();
		var argID = GetArgIntValue(function, 0, context);
		if (BattleManager.Instance.mGrid.TryGetCell(argID, out BattleGridCell cell))
		{
			var distance = GetArgIntValue(function, 1, context);
			if (distance > 0)
			{
				// Same bounds as GetBattleCellNeighbour, but only cells the grid reports as
				// available are fetched.
				BattleManager.Instance.mGrid.FetchAvailableGridIDsInRange(cell.AxialPos, 1, distance, ret);
			}
		}

		retData.ObjectValue = ret;
		return retData;
	}

	FunctionReturnData GetBattleCellAtSpecifiedDistance(CustomFunction function, Context context)
	{
		var retData = GetReturnData();
		var ret = context.GetIntList();
		var argID = GetArgIntValue(function, 0, context);
		if (BattleManager.Instance.mGrid.TryGetCell(argID, out BattleGridCell cell))
		{
			var distance = GetArgIntValue(function, 1, context);
			if (distance > 0)
			{
				// Passes distance as both bounds, where GetBattleCellNeighbour passes 1 and
				// distance. Example: distance 2 requests only the range from 2 to 2.
				BattleManager.Instance.mGrid.FetchGridIDsInRange(cell.AxialPos, distance, distance, ret);
			}
		}

		retData.ObjectValue = ret;
		return retData;
	}

	FunctionReturnData GetBattleCellAtSpecifiedDistanceAvailable(CustomFunction function, Context context)
	{
		var retData = GetReturnData();
		var ret = context.GetIntList();
		var argID = GetArgIntValue(function, 0, context);
		if (BattleManager.Instance.mGrid.TryGetCell(argID, out BattleGridCell cell))
		{
			var distance = GetArgIntValue(function, 1, context);
			if (distance > 0)
			{
				// Combines the single-distance bounds with the availability filter.
				BattleManager.Instance.mGrid.FetchAvailableGridIDsInRange(cell.AxialPos, distance, distance, ret);
			}
		}

		retData.ObjectValue = ret;
		return retData;
	}

	FunctionReturnData GetAllBattleCellList(CustomFunction function, Context context)
	{
		var retData = GetReturnData();
		var ret = context.GetIntList();
		// Returns every key of the grid's cell dictionary, in the dictionary's enumeration order.
		foreach (var pair in BattleManager.Instance.mGrid.CellDict)
		{
			ret.Add(pair.Key);
		}

		retData.ObjectValue = ret;
		return retData;
	}

	FunctionReturnData GetAlivedBattleEntityCellList(CustomFunction function, Context context)
	{
		var retData = GetReturnData();
		var ret = context.GetIntList();
		// Dead entities are skipped, and each living entity contributes the ID of the cell at its
		// GridPos.
		foreach (var pair in BattleManager.Instance.mEntities)
		{
			if (pair.Value.IsAlive)
			{
				BattleManager.Instance.mGrid.TryGetCell(pair.Value.GridPos, out BattleGridCell cell);
				ret.Add(cell.ID);
			}
		}

		retData.ObjectValue = ret;
		return retData;
	}

	FunctionReturnData GetAlivedBattleEntityCellListByTeam(CustomFunction function, Context context)
	{
		var team = GetArgIntValue(function, 0, context);
		var retData = GetReturnData();
		var ret = context.GetIntList();
		foreach (var pair in BattleManager.Instance.mEntities)
		{
			// Both conditions must hold: the entity is alive and its Team equals the team
			// argument.
			if (pair.Value.IsAlive && pair.Value.Team == team)
			{
				BattleManager.Instance.mGrid.TryGetCell(pair.Value.GridPos, out BattleGridCell cell);
				ret.Add(cell.ID);
			}
		}

		retData.ObjectValue = ret;
		return retData;
	}

	FunctionReturnData GetAllAvailableBattleCellList(CustomFunction function, Context context)
	{
		var retData = GetReturnData();
		var ret = context.GetIntList();
		foreach (var pair in BattleManager.Instance.mGrid.CellDict)
		{
			// Filters the full cell dictionary by each cell's IsAvailable.
			if (pair.Value.IsAvailable())
			{
				ret.Add(pair.Key);
			}
		}

		retData.ObjectValue = ret;
		return retData;
	}

	FunctionReturnData GetNeighbourBattleCell(CustomFunction function, Context context)
	{
		var retData = GetReturnData();
		// 1024 is the value returned when the starting cell or its neighbour cannot be found.
		retData.IntValue = 1024;
		var cellID = GetArgIntValue(function, 0, context);
		if (BattleManager.Instance.mGrid.TryGetCell(cellID, out BattleGridCell cell))
		{
			var direction = GetArgIntValue(function, 1, context);
			var distance = GetArgIntValue(function, 2, context);
			// A non-positive distance is raised to 1. Example: distance 0 or -3 looks one step
			// away in the given direction.
			if (distance <= 0)
			{
				distance = 1;
			}
			if (BattleManager.Instance.mGrid.TryGetNeighbourCell(cell, direction, distance, out BattleGridCell neighbour))
			{
				retData.IntValue = neighbour.ID;
			}
		}
		return retData;
	}

	FunctionReturnData GetNeighbourBattleCells(CustomFunction function, Context context)
	{
		var retData = GetReturnData();
		var ret = context.GetIntList();
		var id = GetArgIntValue(function, 0, context);
		if (BattleManager.Instance.mGrid.TryGetCell(id, out BattleGridCell cell))
		{
			var direction = GetArgIntValue(function, 1, context);
			var distance = GetArgIntValue(function, 2, context);
			// Uses the same distance floor as GetNeighbourBattleCell, but collects cells into a
			// list instead of returning a single ID.
			if (distance <= 0)
			{
				distance = 1;
			}
			BattleManager.Instance.mGrid.GetNeighbourCells(cell, direction, distance, ret);
		}

		retData.ObjectValue = ret;
		return retData;
	}

	FunctionReturnData GetBattleCellDirection(CustomFunction function, Context context)
	{
		var retData = GetReturnData();
		var id1 = GetArgIntValue(function, 0, context);
		var id2 = GetArgIntValue(function, 1, context);
		// Both IDs must resolve to cells; otherwise IntValue is not written. The direction enum
		// value is returned as its int.
		if (BattleManager.Instance.mGrid.TryGetCell(id1, out BattleGridCell cell1) && BattleManager.Instance.mGrid.TryGetCell(id2, out BattleGridCell cell2))
		{
			retData.IntValue = (int)BattleManager.Instance.mGrid.GetRelativeDirection(cell1.AxialPos, cell2.AxialPos);
		}

		return retData;
	}

	FunctionReturnData GetBattleCellDistance(CustomFunction function, Context context)
	{
		var retData = GetReturnData();
		var id1 = GetArgIntValue(function, 0, context);
		var id2 = GetArgIntValue(function, 1, context);
		if (BattleManager.Instance.mGrid.TryGetCell(id1, out BattleGridCell cell1) && BattleManager.Instance.mGrid.TryGetCell(id2, out BattleGridCell cell2))
		{
			// Measures the distance between the two cells' axial positions with the grid's static
			// axial-length helper.
			retData.IntValue = BattleGrid.GetAxialLength(cell1.AxialPos, cell2.AxialPos);
		}

		return retData;
	}

	FunctionReturnData GetCharacterModifierList(CustomFunction function, Context context)
	{
		var chrID_retData = function.GetArg(0).GetValue(context);
		var chr = CharacterModel.Instance.GetChrByID(chrID_retData.IntValue);
		RecycleReturnData(chrID_retData);

		var retData = GetReturnData();
		// An unknown character returns the result with no list assigned, unlike the list functions
		// that always attach one.
		if (chr == null)
		{
			return retData;
		}

		var list = context.GetIntList();
		chr.GetAllModifierIDList(list);
		retData.ObjectValue = list;
		return retData;
	}

	FunctionReturnData GetPlayerCharacterListMatching(CustomFunction function, Context context)
	{
		var retData = GetReturnData();
		var ret = context.GetIntList();
		foreach (var chrID in CharacterModel.Instance.mUserData.PlayerChrIDList)
		{
			// Argument 0 is a predicate that reads the current candidate from the EnumCharacter
			// slot, so the slot is overwritten before each evaluation.
			context.SetIntArg(ContextArgType.EnumCharacter, chrID);
			var funcRetData = function.GetArg(0).GetValue(context);
			if (funcRetData.BoolValue)
			{
				ret.Add(chrID);
			}
			RecycleReturnData(funcRetData);
		}

		// Clears the slot after the loop, even when no candidates exist, so later evaluations
		// cannot see the last candidate.
		context.RemoveIntArg(ContextArgType.EnumCharacter);
		retData.ObjectValue = ret;
		return retData;
	}

	FunctionReturnData GetLoverList(CustomFunction function, Context context)
	{
		var retData = GetReturnData();
		var ret = context.GetIntList();
		var chrID_retData = function.GetArg(0).GetValue(context);
		var data = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(chrID_retData.IntValue);
		RecycleReturnData(chrID_retData);

		// Lovers are copied only when the social data exists and reports a positive LoversCount.
		if (data != null && data.LoversCount > 0)
		{
			ret.AddRange(data.LoverList);
		}
		retData.ObjectValue = ret;
		return retData;
	}

	FunctionReturnData GetMates(CustomFunction function, Context context)
	{
		var retData = GetReturnData();
		var ret = context.GetIntList();
		var chrID_retData = function.GetArg(0).GetValue(context);
		var data = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(chrID_retData.IntValue);
		RecycleReturnData(chrID_retData);

		if (data != null)
		{
			// MateList is copied whenever the social data exists, with no count check.
			ret.AddRange(data.MateList);
		}
		retData.ObjectValue = ret;
		return retData;
	}

	FunctionReturnData GetBattleEntityListInRange(CustomFunction function, Context context)
	{
		var retData = GetReturnData();
		var ret = context.GetObjectList();
		var src = GetArgObjectValue<BattleEntity>(function, 0, context);
		var range = GetArgIntValue(function, 1, context);
		// A missing source entity or a range below 1 returns an empty list at once.
		if (src == null || range < 1)
		{
			retData.ObjectValue = ret;
			return retData;
		}

		var team = GetArgIntValue(function, 2, context);
		var targetTeam = src.Team;
		// The team argument selects targets: 1 targets team 1 minus the source's team (source team
		// 0 gives 1), 2 accepts any team, and any other value keeps the source's own team.
		if (team == 1)
		{
			targetTeam = 1 - targetTeam;
		}

		var axialPos = src.GridPos;
		// Walks every axial offset (i, j) whose i, j and i+j all lie within range. Example: range
		// 1 yields seven offsets, from (-1,0), (-1,1) through (1,-1), (1,0), including (0,0).
		for (var i = -range; i <= range; ++i)
		{
			var start = Mathf.Max(-range, -i - range);
			var end = Mathf.Min(range, -i + range);
			for (var j = start; j <= end; ++j)
			{
				var offset = new Vector2Int(i, j);
				// Offsets with axial length below 1 are skipped before the source position is
				// added to them.
				if (BattleGrid.GetAxialLength(offset) < 1)
				{
					continue;
				}
				offset += axialPos;
				if (BattleManager.Instance.mGrid.TryGetCell(offset, out BattleGridCell cell))
				{
					var entity = BattleManager.Instance.GetEntityByID(cell.EntityId);
					// Only living entities that occupy a resolved cell are collected; team 2
					// bypasses the team comparison.
					if (entity != null && entity.IsAlive && (team == 2 || entity.Team == targetTeam))
					{
						ret.Add(entity);
					}
				}
			}
		}
		retData.ObjectValue = ret;
		return retData;
	}

	FunctionReturnData GetBattleEntityListMatching(CustomFunction function, Context context)
	{
		var retData = GetReturnData();
		var ret = context.GetObjectList();
		var infoMap = BattleManager.Instance.GetEntityMap();
		foreach(var pair in infoMap)
		{
			// Each entity is stored in the EnumBattleEntity object slot so that predicate argument
			// 0 can test it.
			context.SetObjectArg(ContextArgType.EnumBattleEntity, pair.Value);
			var funcRetData = function.GetArg(0).GetValue(context);
			if (funcRetData.BoolValue)
			{
				ret.Add(pair.Value);
			}
			RecycleReturnData(funcRetData);
		}

		// Removes the entity slot after filtering, mirroring the character matching functions.
		context.RemoveObjectArg(ContextArgType.EnumBattleEntity);
		retData.ObjectValue = ret;
		return retData;
	}

	FunctionReturnData GetAllBattleEntity(CustomFunction function, Context context)
	{
		var retData = GetReturnData();
		var ret = context.GetObjectList();
		var infoMap = BattleManager.Instance.GetEntityMap();
		foreach (var pair in infoMap)
		{
			ret.Add(pair.Value);
		}
		retData.ObjectValue = ret;
		return retData;
	}

	FunctionReturnData GetAllBattleEntityByTeam(CustomFunction function, Context context)
	{
		var retData = GetReturnData();
		var ret = context.GetObjectList();
		var team = GetArgIntValue(function, 0, context);
		var infoMap = BattleManager.Instance.GetEntityMap();
		foreach (var pair in infoMap)
		{
			// Keeps only entities whose Team equals the argument; living and dead entities are
			// treated alike.
			if (pair.Value.Team != team)
			{
				continue;
			}
			ret.Add(pair.Value);
		}
		retData.ObjectValue = ret;
		return retData;
	}

	FunctionReturnData GetRecipeMaterials(CustomFunction function, Context context)
	{
		var retData = GetReturnData();
		var ret = context.GetObjectList();
		var itemID = GetArgObjectValue<string>(function, 0, context);
		// The pooled list is borrowed only for this block, and the using statement ends the borrow
		// when the block exits.
		using (ListPool<string>.Block(out var recipeList))
		{
			SingletonMonoBehaviour<RecipeModel>.Instance.GetRecipes(itemID, recipeList);
			if (recipeList.Count > 0)
			{
				// The recipe index is clamped to the valid range. Example: with 3 recipes, index 5
				// becomes 2 and index -1 becomes 0.
				var index = Mathf.Clamp(GetArgIntValue(function, 1, context), 0, recipeList.Count - 1);
				var recipeInfo = SingletonMonoBehaviour<RecipeModel>.Instance.GetRecipeInfoByID(recipeList[index]);
				// A null recipe info or a null Materials collection leaves the list empty.
				if (recipeInfo?.Materials != null)
				{
					foreach (var material in recipeInfo.Materials)
					{
						ret.Add(material);
					}
				}
			}
		}
		retData.ObjectValue = ret;
		return retData;
	}

	FunctionReturnData GetMaterialItemInfo(CustomFunction function, Context context)
	{
		var retData = GetReturnData();
		var material = GetArgObjectValue<RecipeMaterial>(function, 0, context);
		if (material != null)
		{
			// Returns the material's item info ID, or an empty string when the argument is not a
			// RecipeMaterial.
			retData.ObjectValue = material.InfoID;
		}
		else
		{
			retData.ObjectValue = string.Empty;
		}
		return retData;
	}

	FunctionReturnData GetMaterialAmount(CustomFunction function, Context context)
	{
		var retData = GetReturnData();
		var material = GetArgObjectValue<RecipeMaterial>(function, 0, context);
		if (material != null)
		{
			// The amount is written only for a valid material; otherwise IntValue is left as
			// supplied.
			retData.IntValue = material.Amount;
		}
		return retData;
	}

	FunctionReturnData GetRecipeCount(CustomFunction function, Context context)
	{
		var retData = GetReturnData();
		var itemID = GetArgObjectValue<string>(function, 0, context);
		retData.IntValue = SingletonMonoBehaviour<RecipeModel>.Instance.GetRecipeCount(itemID);
		return retData;
	}

	FunctionReturnData GetMoveTargetList(CustomFunction function, Context context)
	{
		var retData = GetReturnData();
		var ret = context.GetObjectList();
		// The caster is read from the context rather than from an argument, and its current
		// action's targets are copied as-is.
		var value = context.GetObjectArg<BattleEntity>(ContextArgType.CasterBattleEntity);
		if (value != null)
		{
			if (value.CurrentAction != null)
			{
				ret.AddRange(value.CurrentAction.Targets);
			}
		}
		retData.ObjectValue = ret;
		return retData;
	}

	FunctionReturnData GetTravelPlayerList(CustomFunction function, Context context)
	{
		var retData = GetReturnData();
		var list = context.GetIntList();
		// Copies the IDs of characters dispatched on the map.
		foreach (var chrID in MapModel.Instance.mUserData.DispatchedChrIDList)
		{
			list.Add(chrID);
		}
		retData.ObjectValue = list;
		return retData;
	}

	FunctionReturnData GetTravelPlayerListMatching(CustomFunction function, Context context)
	{
		var retData = GetReturnData();
		var ret = context.GetIntList();
		foreach (var chrID in MapModel.Instance.mUserData.DispatchedChrIDList)
		{
			// Same filtering pattern as GetPlayerCharacterListMatching, applied to dispatched
			// characters.
			context.SetIntArg(ContextArgType.EnumCharacter, chrID);
			var funcRetData = function.GetArg(0).GetValue(context);
			if (funcRetData.BoolValue)
			{
				ret.Add(chrID);
			}
			RecycleReturnData(funcRetData);
		}

		context.RemoveIntArg(ContextArgType.EnumCharacter);
		retData.ObjectValue = ret;
		return retData;
	}

	FunctionReturnData GetEntityDataByBuildingType(CustomFunction function, Context context)
	{
		var retData = GetReturnData();
		var ret = context.GetStringList();
		var buildingType = GetArgIntValue(function, 0, context);
		// The building model fills the string list with entity IDs of the requested building type.
		BuildingModel.Instance.GetEntityIdListByBuildingType(buildingType, ret);
		retData.ObjectValue = ret;
		return retData;
	}

	FunctionReturnData GetMapEntityListMatching(CustomFunction function, Context context)
	{
		var retData = GetReturnData();
		var ret = context.GetStringList();
		foreach (var pair in MapEntityModel.Instance.mUserData.mEntityDataDict)
		{
			// Map entity keys are strings, so candidates go into an object slot rather than an int
			// slot.
			context.SetObjectArg(ContextArgType.EnumMapEntity, pair.Key);
			var funcRetData = function.GetArg(0).GetValue(context);
			if (funcRetData.BoolValue)
			{
				ret.Add(pair.Key);
			}
			RecycleReturnData(funcRetData);
		}
		context.RemoveObjectArg(ContextArgType.EnumMapEntity);
		retData.ObjectValue = ret;
		return retData;
	}

	FunctionReturnData GetCharacterEntityListMatching(CustomFunction function, Context context)
	{
		var retData = GetReturnData();
		var ret = context.GetStringList();
		foreach (var pair in MapEntityModel.Instance.mUserData.mEntityDataDict)
		{
			// Non-character entities are skipped before the predicate runs, so it sees only
			// character entities through the EnumCharacterEntity slot.
			if (pair.Value.GetEntityType() != MapEntityType.Character)
			{
				continue;
			}
			context.SetObjectArg(ContextArgType.EnumCharacterEntity, pair.Key);
			var funcRetData = function.GetArg(0).GetValue(context);
			if (funcRetData.BoolValue)
			{
				ret.Add(pair.Key);
			}
			RecycleReturnData(funcRetData);
		}

		context.RemoveObjectArg(ContextArgType.EnumCharacterEntity);
		retData.ObjectValue = ret;
		return retData;
	}

	FunctionReturnData GetCharacterListMatching(CustomFunction function, Context context)
	{
		var retData = GetReturnData();
		var ret = context.GetIntList();
		// Filters every character key in the character map, not only player characters.
		foreach (var pair in CharacterModel.Instance.mUserData.ChrMap)
		{
			context.SetIntArg(ContextArgType.EnumCharacter, pair.Key);
			var funcRetData = function.GetArg(0).GetValue(context);
			if (funcRetData.BoolValue)
			{
				ret.Add(pair.Key);
			}
			RecycleReturnData(funcRetData);
		}

		context.RemoveIntArg(ContextArgType.EnumCharacter);
		retData.ObjectValue = ret;
		return retData;
	}

	FunctionReturnData GetRegionCharacterListMatching(CustomFunction function, Context context)
	{
		var retData = GetReturnData();
		var ret = context.GetIntList();
		using (ListPool<int>.Block(out var charIDList))
		{
			var regionArgRetData = function.GetArg(0).GetValue(context);
			var regionID = regionArgRetData.ObjectValue as string;
			RecycleReturnData(regionArgRetData);
			// The region string is split into an area ID and a region type. If the split or the
			// region lookup fails, charIDList stays empty and the result is an empty list.
			if (TrySplitMapRegion(regionID, out string areaID, out string regionType))
			{
				var regionInfo = MapModel.Instance.GetRegionInfo(areaID, regionType);
				if (regionInfo != null)
				{
					foreach (var entityID in regionInfo.EntityIDList)
					{
						var entityData = MapEntityModel.Instance.GetEntityData(entityID);
						// Character map entities contribute their TargetID as the character ID.
						if (entityData != null && entityData.GetEntityType() == MapEntityType.Character)
						{
							charIDList.Add(entityData.TargetID);
						}
					}
					// When the player party is at this region, dispatched characters join the
					// candidates. An ID found both ways is tested twice and can appear twice in
					// the result.
					if (MapModel.Instance.IsPlayerPosition(areaID, regionType))
					{
						foreach (var chrID in MapModel.Instance.mUserData.DispatchedChrIDList)
						{
							charIDList.Add(chrID);
						}
					}
				}
			}

			foreach (var chrID in charIDList)
			{
				context.SetIntArg(ContextArgType.EnumCharacter, chrID);
				// Argument 1 is the predicate, since argument 0 held the region; the region data
				// local is reused for each predicate result.
				regionArgRetData = function.GetArg(1).GetValue(context);
				if (regionArgRetData.BoolValue)
				{
					ret.Add(chrID);
				}
				RecycleReturnData(regionArgRetData);
			}
		}
		
		context.RemoveIntArg(ContextArgType.EnumCharacter);
		retData.ObjectValue = ret;
		return retData;
	}
}

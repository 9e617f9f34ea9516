/*
 * Runs a recurring, timed challenge. On each quarter tick, OnQuarterChanged first expires an
 * overdue challenge through EndChallenge, then spawns a new challenger through CreateChallenger
 * once NextQuestTime is reached. CreateChallenger picks a random challenger definition and scales
 * it to the strongest player character. It places the challenger's map entity at the configured
 * start region and schedules both its expiry and the next spawn. WinChallenge and LoseChallenge
 * settle the outcome with item drops, prestige, potential and record entries. Like EndChallenge,
 * they set EndTime to -1 and clear EntityID so the tick stops treating the challenge as active.
 */
using System.Collections.Generic;
using Custom;
using UnityEngine;

public class ChallengerInfo
{
	public int ID;

	public int NationNameID;

	/// <summary>
	/// Item ids from which WinChallenge draws one extra reward at random, with a 30% chance.
	/// </summary>
	public List<string> RewardItemInfoIDs;

	/// <summary>
	/// Character templates indexed by QuestLevel, which CreateChallenger clamps to 0..6, so the
	/// highest level needs a seventh entry.
	/// </summary>
	public List<string> TemplateIDList;
}
/// <summary>
/// Rewards for one quest level; ChallengeLevelInfoTable is indexed by the QuestLevel chosen when
/// the challenger spawned.
/// </summary>
public class ChallengeLevelInfo
{
	public int BonusPrestige;
	public int BonusPotential;
	/// <summary>
	/// Item id to count; WinChallenge drops exactly one entry, picked uniformly at random.
	/// </summary>
	public Dictionary<string, int> BonusItemMap;
}
public class ChallengeUserData
{
	/// <summary>
	/// WinChallenge uses this value as an index into ChallengerInfoTable.
	/// </summary>
	public int ChallengerInfoID;
	/// <summary>
	/// -1 until the first challenger is created, then a value from 0 to 6.
	/// </summary>
	public int QuestLevel;
	public string EntityID;
	/// <summary>
	/// Absolute time in total quarters at which the quarter tick spawns the next challenger.
	/// </summary>
	public int NextQuestTime;
	/// <summary>
	/// Absolute quarter at which an active challenge expires; -1 means no challenge is active, and
	/// every settle path sets it back to -1.
	/// </summary>
	public int EndTime;
}
public class ChallengeGameData : BaseGameData
{
	public string StartLocationID;
	public string StartRegionID;
	/// <summary>
	/// Interval and Duration are counted in quarters, the same unit as TotalQuarters.
	/// </summary>
	public int Interval;
	public int Duration;
	public ChallengerInfo[] ChallengerInfoTable;
	public ChallengeLevelInfo[] ChallengeLevelInfoTable;
}
public class ChallengeModel : ModelBase<ChallengeModel>, IModel
{
	private ILogService mLogService;
	public ChallengeUserData mUserData;
	public ChallengeGameData mGameData;
	/// <summary>
	/// Subscribes to the quarter tick, so OnQuarterChanged runs each time Time.UpdateQuarter is
	/// broadcast.
	/// </summary>
	void IModel.InitModel(ILogService logService)
	{
		mLogService = logService;
		mName = "Challenge";
		EventDispatcher.AddListener("Time.UpdateQuarter", OnQuarterChanged);
	}
	void IModel.LoadGameData()
	{
		if (!GlobalManager.Instance.TryGetGameData(GameDataType.Challenge, out mGameData))
			mLogService.LogError($"{mName}Model 游戏数据加载失败");
	}
	void IModel.LoadInfo()
	{

	}
	void IModel.AfterLoadGameData()
	{

	}
	void IModel.LoadUserData(string path, List<ulong> srcModList, List<ulong> newModList)
	{
		// A null path is a new game: no active challenge, and the first challenger arrives 96
		// quarters after the current total.
		if (path == null)
		{
			mUserData = new ChallengeUserData()
			{
				QuestLevel = -1,
				EntityID = string.Empty,
				EndTime = -1,
				NextQuestTime = TimeModel.Instance.mUserData.TotalQuarters + 96
			};
		}
		else
		{
			mUserData = DataManager.Instance.Load<ChallengeUserData>(mName, DataType.User, path);
			// A failed load falls back to the same fresh state instead of leaving the user data
			// null.
			if (mUserData == null)
			{
				mUserData = new ChallengeUserData()
				{
					QuestLevel = -1,
					EntityID = string.Empty,
					EndTime = -1,
					NextQuestTime = TimeModel.Instance.mUserData.TotalQuarters + 96
				};
			}
		}
	}
	void IModel.UnloadUserData()
	{
		mUserData = null;
	}
	void IModel.AfterLoadUserData()
	{

	}
	void IModel.SaveGame(string path)
	{
		DataManager.Instance.Save(mName, mUserData, DataType.User, path);
	}
	public void SaveInfo()
	{
		GlobalManager.Instance.SaveGameData(GameDataType.Challenge);
	}

	public void CreateChallenger()
	{
		// Tracks the highest rank among player characters; with no characters it stays 0.
		int maxRank = 0;
		var chrIDList = CharacterModel.Instance.GetPlayerChrIDList();
		foreach (var chrID in chrIDList)
		{
			var rank = CharacterModel.Instance.GetChrByID(chrID).GetRank();
			if (rank > maxRank)
				maxRank = rank;
		}
		// Maps rank to quest level: rank 8 gives 3, rank 5 or lower gives 0, and rank 11 or higher
		// caps at 6.
		maxRank = Mathf.Clamp(maxRank - 5, 0, 6);
		// 挑战者
		var challenger = mGameData.ChallengerInfoTable[UnityEngine.Random.Range(0, mGameData.ChallengerInfoTable.Length)];
		mUserData.QuestLevel = maxRank;
		// 一个挑战者
		var list = ListPool<MapEntityData>.Get();
		var chr = CharacterModel.Instance.GenerateCharacter(challenger.TemplateIDList[maxRank]);
		MapEntityModel.Instance.CreateEntityDataWithTargetID(chr.InfoID, 1, list, chr.ID);
		// The entity is taken out before the pooled list is recycled, since the pool may hand the
		// list to another caller afterwards.
		var entityData = list[0];
		ListPool<MapEntityData>.Recycle(list);
		// 安置
		var regionInfo = MapModel.Instance.GetRegionInfo(mGameData.StartLocationID, mGameData.StartRegionID);
		entityData.LocationID = mGameData.StartLocationID;
		entityData.RegionID = mGameData.StartRegionID;
		// Registers the entity with the start region; the arrival record and map display only
		// happen when the player stands in that region.
		regionInfo.AddEntityID(entityData.ID);
		if (MapModel.Instance.IsPlayerPosition(mGameData.StartLocationID, mGameData.StartRegionID))
		{
			var text = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.ChallengerCome, chr.GetName());
			RecordModel.Instance.AddRecord(CustomColor.Normal, text);
			EventDispatcher.Broadcast("Map.ShowEntity", entityData.ID, true);
		}

		mUserData.ChallengerInfoID = challenger.ID;
		mUserData.EntityID = entityData.ID;
		mUserData.EndTime = TimeModel.Instance.mUserData.TotalQuarters + mGameData.Duration;
		// The next spawn is Interval scaled by a random factor in [0.9, 1.1] and rounded up:
		// Interval 100 with factor 0.955 gives 96 quarters from now.
		mUserData.NextQuestTime = TimeModel.Instance.mUserData.TotalQuarters + Mathf.CeilToInt(mGameData.Interval * UnityEngine.Random.Range(0.9f, 1.1f));

		var nation = Singleton<LocalizationManager>.Instance.GetText(challenger.NationNameID);
		var location = MapModel.Instance.GetMapInfo(mGameData.StartLocationID).GetName();
		var region = regionInfo.GetName();
		var rumor = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.StartChallenge, nation, location, region);
		// The rumor is recorded whether or not the player is at the start region.
		RecordModel.Instance.AddRecord(RecordType.Rumor, rumor);
	}
	public void WinChallenge()
	{
		// Clearing EndTime first keeps the quarter tick from also expiring this challenge through
		// EndChallenge.
		mUserData.EndTime = -1;
		// 加奖励物品
		var challengeLevelInfo = mGameData.ChallengeLevelInfoTable[mUserData.QuestLevel];
		var entityData = MapEntityModel.Instance.GetEntityData(mUserData.EntityID);
		var name = entityData.GetName();
		var text = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.ChallengerFailingChat, name);
		RecordModel.Instance.AddRecord(CustomColor.Teal, text);
		// Uniform pick over the bonus map. With three entries and random 2, the loop counts down
		// past the first two pairs and grants the third. An empty map grants nothing.
		int random = UnityEngine.Random.Range(0, challengeLevelInfo.BonusItemMap.Count);
		foreach (var pair in challengeLevelInfo.BonusItemMap)
		{
			if (random == 0)
			{
				var itemInfoID = pair.Key;
				var count = pair.Value;
				using (ListPool<MapEntityData>.Block(out var list))
				{
					MapEntityModel.Instance.CreateEntityData(itemInfoID, count, list);
					foreach (var item in list)
					{
						// Reward items drop at the challenger's own location and region.
						MapModel.Instance.MoveEntity(entityData.LocationID, entityData.RegionID, item);
					}
				}
				var sb = Util.GetStringBuilder();
				// The leave message is recorded only when the item info is found, although the
				// items have already been dropped by then.
				if (ItemModel.Instance.TryGetItemInfo(itemInfoID, out var itemInfo))
				{
					sb.Append(itemInfo.GetFullName(count));
					// Gives a 30% chance of an extra item from this challenger's
					// RewardItemInfoIDs, appended to the same message.
					if (UnityEngine.Random.value < 0.3f)
					{
						var info = mGameData.ChallengerInfoTable[mUserData.ChallengerInfoID];
						if (ItemModel.Instance.TryGetItemInfo(info.RewardItemInfoIDs.GetRandomValue(), out itemInfo))
						{
							sb.Append(Singleton<LocalizationManager>.Instance.GetText("721")).Append(itemInfo.GetFullName(1));
							using (ListPool<MapEntityData>.Block(out var list))
							{
								MapEntityModel.Instance.CreateEntityData(itemInfo.ID, 1, list);
								foreach (var item in list)
								{
									MapModel.Instance.MoveEntity(entityData.LocationID, entityData.RegionID, item);
								}
							}
						}
					}
					text = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.ChallengerFailingLeave, name, sb.ToString());
					RecordModel.Instance.AddRecord(CustomColor.Normal, text);
				}
				Util.RecycleStringBuiler(sb);
				break;
			}
			random--;
		}
		// 社会影响力
		var battlePlayers = BattleManager.Instance.GetBattlePlayers();
		// Prestige, the rumor and potential are granted only when the battle has player
		// participants; the first one is named as the winner.
		if (battlePlayers.Count > 0)
		{
			var cutChr = CharacterModel.Instance.GetChrByID(battlePlayers[0]);
			var rumor = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.WinChallenge, SchoolModel.Instance.mUserData.SchoolName, cutChr.GetName(), name);
			RecordModel.Instance.AddRecord(RecordType.Rumor, rumor);
			SchoolModel.Instance.ChangePrestige(challengeLevelInfo.BonusPrestige, MsgShowType.Record);
			// 角色历练
			foreach (var chrID in MapModel.Instance.mUserData.DispatchedChrIDList)
			{
				var character = CharacterModel.Instance.GetChrByID(chrID);
				character.AddPotential(challengeLevelInfo.BonusPotential);
			}
			RecordModel.Instance.ShowTravePotentialGainMsg(challengeLevelInfo.BonusPotential);
		}

		// The entity is queued for destruction rather than removed at once, and clearing EntityID
		// makes GetChallengerID report no challenger.
		MapEntityModel.Instance.AddToDestructionList(mUserData.EntityID);
		mUserData.EntityID = string.Empty;
	}
	public void LoseChallenge()
	{
		mUserData.EndTime = -1;
		// 扣社会影响力
		var entityData = MapEntityModel.Instance.GetEntityData(mUserData.EntityID);
		var name = entityData.GetName();
		var text = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.ChallengerWiningChat, name);
		RecordModel.Instance.AddRecord(CustomColor.Teal, text);
		text = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.ChallengerWiningLeave, name);
		RecordModel.Instance.AddRecord(CustomColor.Normal, text);
		var leader = CharacterModel.Instance.GetLeader();
		var rumor = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.LoseChallenge, SchoolModel.Instance.mUserData.SchoolName, leader.GetName(), name);
		RecordModel.Instance.AddRecord(RecordType.Rumor, rumor);
		var challengeLevelInfo = mGameData.ChallengeLevelInfoTable[mUserData.QuestLevel];
		// The loss penalty uses fixed arguments, so unlike a win it does not depend on the quest
		// level.
		SchoolModel.Instance.LostPrestigeByPercentage(0.1f, 50, MsgShowType.Record);

		MapEntityModel.Instance.AddToDestructionList(mUserData.EntityID);
		mUserData.EntityID = string.Empty;
	}
	public void EndChallenge()
	{
		// Handles expiry with no result; if the entity lookup returns null, only the user data is
		// reset.
		var entityData = MapEntityModel.Instance.GetEntityData(mUserData.EntityID);
		if (entityData != null)
		{
			// A challenger whose character has joined the school keeps its entity; otherwise the
			// entity is removed and a rumor records that nobody accepted.
			if (entityData.GetTarget<Character>() is Character chr && !chr.IsJoinedSchool())
			{
				var name = entityData.GetName();
				if (MapModel.Instance.IsPlayerPosition(entityData.LocationID, entityData.RegionID))
				{
					var text = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.ChallengerWiningLeave, name);
					RecordModel.Instance.AddRecord(CustomColor.Normal, text);
				}
				// 移除
				MapEntityModel.Instance.AddToDestructionList(mUserData.EntityID);
				// 传闻
				var rumor = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.NobodyAcceptChallenge, name);
				RecordModel.Instance.AddRecord(RecordType.Rumor, rumor);
			}
		}
		// The reset runs on every path so the tick does not call EndChallenge again for the same
		// challenge.
		mUserData.EntityID = string.Empty;
		mUserData.EndTime = -1;
	}
	public string GetChallengerID()
	{
		return mUserData.EntityID;
	}
	private void OnQuarterChanged()
	{
		// Expiry is checked before spawning, so when both fall due in the same quarter the old
		// challenge is cleared before CreateChallenger overwrites EntityID.
		if (mUserData.EndTime != -1 && TimeModel.Instance.mUserData.TotalQuarters >= mUserData.EndTime)
		{
			EndChallenge();
		}
		if (TimeModel.Instance.mUserData.TotalQuarters >= mUserData.NextQuestTime)
		{
			CreateChallenger();
		}
	}
	/// <summary>
	/// NPC玩家等能否开始挑战
	/// </summary>
	public bool CanChallengeByNPC()
	{
		if (mUserData.EndTime != -1)
		{
			// True during the last third of an active challenge, with Duration/3 using integer
			// division: with Duration 30 and EndTime 100, quarter 90 onward qualifies, including
			// quarters past EndTime until the challenge is settled.
			if ((mUserData.EndTime - TimeModel.Instance.TotalQuarters) <= (mGameData.Duration / 3))
				return true;
		}
		return false;
	}

	void IModel.SaveMod(ulong modID)
	{
	}

	/// <summary>
	/// The model contributes no mod files.
	/// </summary>
	int IModel.GetModFileCount(Custom.Distribution.ModInfo modInfo)
	{
		return 0;
	}

	void IModel.LoadModGameData(Custom.Distribution.ModInfo modInfo)
	{
	}
}

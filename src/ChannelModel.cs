/*
 * Tracks each character's meridian state in ChrChannelMap, keyed by character id: a Zhenqi pool,
 * the acupoints unlocked per channel and partial progress on the rest. GetChannelRootData creates
 * that state lazily, with an empty entry for every channel in the game data, and most
 * per-character methods reach the state through it. BreakAcupoint spends Zhenqi to advance
 * acupoints in a channel's listed order, while BreakAllAcupointWithoutZhenqi unlocks them for
 * free. Both apply an acupoint's stat properties when it unlocks and broadcast change events.
 * AddZhenqi and SetZhenqi keep the pool within the character game data's maximum, and
 * AfterLoadUserData drops state for characters that no longer exist.
 */
using System.Collections.Generic;
using UnityEngine;

public class AcupointData
{
	/// <summary>
	/// 解锁
	/// </summary>
	public bool IsOn;
	/// <summary>
	/// 当前针灸进度
	/// </summary>
	public int Progress;
}
public class AcupointInfo
{
	public int ID;
	public string Name;
	/// <summary>
	/// Progress needed to unlock; BreakAcupoint fills an acupoint's Progress up to this value.
	/// </summary>
	public int TotalProgress;
	/// <summary>
	/// Stat bonuses applied to the character once, when the acupoint unlocks.
	/// </summary>
	public List<AdditionalProperty> Properties;
}
public class AcupointExcelInfo
{
	public int ID;
	/// <summary>
	/// 名称
	/// </summary>
	public string Name;
	/// <summary>
	/// 总值
	/// </summary>
	public int TotalProgress;
	/// <summary>
	/// 效果类型
	/// </summary>
	public int EffectType;
	/// <summary>
	/// 属性
	/// </summary>
	public int Property;
	/// <summary>
	/// 真气增加
	/// </summary>
	public int IsFactor;
	/// <summary>
	/// 数值类型
	/// </summary>
	public int ValueType;
	/// <summary>
	/// 数值
	/// </summary>
	public string Value;
}
public class ChannelUserData
{
	/// <summary>
	/// Keyed by character id.
	/// </summary>
	public Dictionary<int, ChrChannelRootData> ChrChannelMap;
}
public class ChannelGameData : BaseGameData
{
	public Dictionary<int, ChrChannelInfo> ChannelInfoMap;
	public Dictionary<int, AcupointInfo> AcupointInfoMap;
	public List<int> ChannelList;
}
public class ChannelModel : ModelBase<ChannelModel>, IModel
{
	private ILogService mLogService;
	public ChannelUserData mUserData;
	public ChannelGameData mGameData;
	void IModel.InitModel(ILogService logService)
	{
		mLogService = logService;
		mName = "Channel";
	}
	void IModel.LoadGameData()
	{
		if (!GlobalManager.Instance.TryGetGameData(GameDataType.Channel, out mGameData))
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
		if (path == null)
			mUserData = new ChannelUserData() { ChrChannelMap = new Dictionary<int, ChrChannelRootData>() };
		else
		{
			mUserData = DataManager.Instance.Load<ChannelUserData>(mName, DataType.User, path);
			// Unlike a new game, a failed load is not replaced with fresh data; it raises the
			// global verification-failure flag instead.
			if (mUserData == null)
				GlobalManager.VerificationFailed = true;
		}
	}
	void IModel.AfterLoadUserData()
	{
		// 清除已经消失的NPC数据
		using (ListPool<int>.Block(out var invalidIDList))
		{
			// Ids are collected first and removed afterwards, because removing from a Dictionary
			// while enumerating it throws.
			foreach (var pair in mUserData.ChrChannelMap)
			{
				if (CharacterModel.Instance.GetChrByID(pair.Key) == null)
					invalidIDList.Add(pair.Key);
			}
			foreach (var id in invalidIDList)
			{
				mUserData.ChrChannelMap.Remove(id);
			}
		}
	}
	void IModel.UnloadUserData()
	{
		mUserData = null;
	}
	void IModel.SaveGame(string path)
	{
		DataManager.Instance.Save(mName, mUserData, DataType.User, path);
	}

	/// <summary>
	/// Returns null for an unknown channel id.
	/// </summary>
	public ChrChannelInfo GetChannelInfo(int channelID)
	{
		mGameData.ChannelInfoMap.TryGetValue(channelID, out var info);
		return info;
	}
	/// <summary>
	/// Returns null for an unknown acupoint id.
	/// </summary>
	public AcupointInfo GetAcupointInfo(int acupointID)
	{
		mGameData.AcupointInfoMap.TryGetValue(acupointID, out var info);
		return info;
	}
	public ChrChannelRootData GetChannelRootData(int chrID)
	{
		// The new entry is stored immediately, so any character looked up even once is written out
		// by SaveGame.
		if (!mUserData.ChrChannelMap.TryGetValue(chrID, out var data))
		{
			data = new ChrChannelRootData()
			{
				ChrID = chrID,
				AcupointDataMap = new Dictionary<int, AcupointData>(),
				ChannelDataMap = new Dictionary<int, ChrChannelData>(),
				Zhenqi = 0
			};
			// Each channel from the game data gets an empty unlocked set; acupoint entries are
			// only added later, when an acupoint is first touched.
			foreach (var pair in mGameData.ChannelInfoMap)
			{
				var channelID = pair.Key;
				// 需要补充经脉数据
				if (!data.ChannelDataMap.ContainsKey(channelID))
				{
					var chanelData = new ChrChannelData()
					{
						ID = channelID,
						AcupointMap = new HashSet<int>(),
					};
					data.ChannelDataMap[channelID] = chanelData;
				}
			}
			mUserData.ChrChannelMap.Add(chrID, data);
		}
		return data;
	}
	public ChrChannelData GetChannelData(int chrID, int channelID)
	{
		var root = GetChannelRootData(chrID);
		return root.GetChannelData(channelID);
	}
	public AcupointData GetAcupointData(int chrID, int acupointID)
	{
		var root = GetChannelRootData(chrID);
		return root.GetAcupointData(acupointID);
	}
	/// <summary>
	/// 突破穴位
	/// </summary>
	/// <param name="chrID"></param>
	/// <param name="channelID"></param>
	public void BreakAcupoint(int chrID, int channelID, int count = 1)
	{
		var root = GetChannelRootData(chrID);
		// The cast truncates, so a pool below 1 counts as empty and nothing is spent.
		if ((int)root.Zhenqi <= 0)
			return;
		var chr = CharacterModel.Instance.GetChrByID(chrID);
		// 经脉信息
		var channelData = root.GetChannelData(channelID);
		var channelInfo = GetChannelInfo(channelID);
		int tempCount = 0;
		// Acupoints are walked in the channel's listed order with unlocked ones skipped, so Zhenqi
		// always goes to the first locked acupoint.
		foreach (var acupointID in channelInfo.AcupointList)
		{
			// 穴位信息
			var data = root.GetAcupointData(acupointID);
			if (data == null)
			{
				data = new AcupointData()
				{
					IsOn = false,
					Progress = 0,
				};
				root.AcupointDataMap[acupointID] = data;
			}
			else if (data.IsOn) continue;

			var info = GetAcupointInfo(acupointID);
			// 差距
			var lackProgress = info.TotalProgress - data.Progress;
			lackProgress = Mathf.Max(0, lackProgress);

			if (root.Zhenqi >= lackProgress)
			{
				// 真气足，解锁穴位
				root.Zhenqi -= lackProgress;
				data.Progress = info.TotalProgress;
				data.IsOn = true;
				channelData.AcupointMap.Add(acupointID);
				tempCount++;
				CharacterStatUtility.Instance.SetProperties(chr, info.Properties, CharacterStatUtility.StatAction.Use, StatSource.Channel);
			}
			else
			{
				// 真气不够，增加进度
				data.Progress += (int)root.Zhenqi;
				root.Zhenqi = 0;
			}
			EventDispatcher.Broadcast<int, int>("Character.OnChrAcupointChanged", chrID, acupointID);
			// Stops when the pool is spent or count acupoints have unlocked, so the default count
			// of 1 allows at most one unlock per call.
			if ((int)root.Zhenqi <= 0) break;
			if (tempCount >= count) break;
		}

		// Channel events fire only when something unlocked; the Zhenqi event fires on every call
		// that got past the early return.
		if (tempCount > 0)
		{
			EventDispatcher.Broadcast<int, int>("Character.OnChrChannelChanged", chrID, channelID);
			EventDispatcher.Broadcast<int, int>("Character.UpdateChannel", chrID, channelID);
		}
		EventDispatcher.Broadcast("Character.OnChrZhenqiChanged", chrID);
	}
	/// <summary>
	/// Unlocks every locked acupoint in all channels at no Zhenqi cost. Already unlocked ones are
	/// skipped, so their properties are not applied a second time.
	/// </summary>
	public void BreakAllAcupointWithoutZhenqi(int chrID)
	{
		var root = GetChannelRootData(chrID);
		var chr = CharacterModel.Instance.GetChrByID(chrID);
		foreach (var pair in mGameData.ChannelInfoMap)
		{
			var channelID = pair.Key;
			var channelInfo = pair.Value;
			// 经脉信息
			var channelData = root.GetChannelData(channelID);
			bool hasBreak = false;
			foreach (var acupointID in channelInfo.AcupointList)
			{
				// 穴位信息
				var data = root.GetAcupointData(acupointID);
				if (data == null)
				{
					data = new AcupointData()
					{
						IsOn = false,
						Progress = 0,
					};
					root.AcupointDataMap[acupointID] = data;
				}
				else if (data.IsOn) continue;

				var info = GetAcupointInfo(acupointID);

				hasBreak = true;
				data.Progress = info.TotalProgress;
				data.IsOn = true;
				channelData.AcupointMap.Add(acupointID);
				CharacterStatUtility.Instance.SetProperties(chr, info.Properties, CharacterStatUtility.StatAction.Use, StatSource.Channel);
				EventDispatcher.Broadcast<int, int>("Character.OnChrAcupointChanged", chrID, acupointID);
			}
			if (hasBreak)
			{
				EventDispatcher.Broadcast<int, int>("Character.OnChrChannelChanged", chrID, channelID);
				EventDispatcher.Broadcast<int, int>("Character.UpdateChannel", chrID, channelID);
			}
		}
	}
	public void RemoveChr(int chrID)
	{
		// An unknown id is simply ignored.
		mUserData.ChrChannelMap.Remove(chrID);
	}
	public void AddZhenqi(int chrID, float zhenqi)
	{
		var root = GetChannelRootData(chrID);
		// Clamped to the range 0 to MaxZhenqi, so a negative amount drains the pool: Zhenqi 90
		// plus 20 with a maximum of 100 gives 100.
		root.Zhenqi = Mathf.Clamp(root.Zhenqi + zhenqi, 0, CharacterModel.Instance.mGameData.MaxZhenqi);
		EventDispatcher.Broadcast("Character.OnChrZhenqiChanged", chrID);
	}
	public void SetZhenqi(int chrID, float zhenqi)
	{
		var root = GetChannelRootData(chrID);
		root.Zhenqi = Mathf.Clamp(zhenqi, 0, CharacterModel.Instance.mGameData.MaxZhenqi);
		EventDispatcher.Broadcast("Character.OnChrZhenqiChanged", chrID);
	}

	void IModel.SaveMod(ulong modID)
	{
	}

	int IModel.GetModFileCount(Custom.Distribution.ModInfo modInfo)
	{
		return 0;
	}

	void IModel.LoadModGameData(Custom.Distribution.ModInfo modInfo)
	{
	}
}

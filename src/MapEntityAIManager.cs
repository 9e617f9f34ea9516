/*
 * Owns the behavior trees of AI-driven characters, pooling tree instances in one stack per AI type
 * and mapping entity IDs to their active data. Trees never tick on their own. Each time half a
 * unit of game time has passed, LateGameUpdate ticks only the entries whose UpdateID matches the
 * current bucket, cycling buckets 1 to 40. AddEntityAI hands out buckets round-robin, and removal
 * or Reset pushes entries back onto their pool. Init must run first, since it creates the map, the
 * BehaviorManager and the update listener.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Custom;

public class MapEntityAIManager : Singleton<MapEntityAIManager>
{
	private const string EntityAIPrefab = "MapEntityAI.prefab";
	private const string DiscipleAIPrefab = "DiscipleAI.prefab";
	/// <summary>
	/// Idle pools: RecycleAIData pushes onto them and GenerateAIData pops from them, creating fresh
	/// instances when a pool is empty.
	/// </summary>
	private Stack<MapEntityAIData> EntityAIStack = new Stack<MapEntityAIData>();
	private Stack<MapEntityAIData> DiscipleAIStack = new Stack<MapEntityAIData>();

	public Dictionary<string, MapEntityAIData> AIDataMap;
	private Transform mBehaviorManagerTrans;
	/// <summary>
	/// Number of tick buckets, and also the number of disciple trees pre-generated.
	/// </summary>
	private const int MaxUpdateID = 40;
	private int CurUpdateID;
	private int NextUpdateID;
	/// <summary>
	/// Game time gathered since the last pass. It is reset to zero rather than reduced, so any
	/// overshoot past 0.5 is dropped.
	/// </summary>
	private float ElapsedTime;
	private int EntityAICount;
	private int DiscipleAICount;
	public AIFlag mAIFlag;

	public void Init()
	{
		GameObject behaviorManagerGo = new GameObject("BehaviorManager");
		mBehaviorManagerTrans = behaviorManagerGo.transform;
		BehaviorManager bMgr = behaviorManagerGo.AddComponent<BehaviorManager>();
		// A custom interval means the manager never ticks trees by itself; only the explicit Tick
		// calls in LateGameUpdate run them.
		bMgr.UpdateInterval = UpdateIntervalType.Custom;

		EventDispatcher.AddListener("Time.LateGameUpdate", LateGameUpdate);

		if (AIDataMap == null)
		{
			AIDataMap = new Dictionary<string, MapEntityAIData>();
		}

		ElapsedTime = 0f;
		NextUpdateID = 1;
		CurUpdateID = 1;
	}

	public void Reset()
	{
		foreach (var pair in AIDataMap)
		{
			// Each entry is recycled onto its pool first. The map is cleared after the loop
			// because it cannot change while it is being enumerated.
			RecycleAIData(pair.Value);
		}
		AIDataMap.Clear();

		ElapsedTime = 0f;
		NextUpdateID = 1;
		CurUpdateID = 1;
	}

	public void RemoveEntityAIData(string entityID)
	{
		MapEntityAIData entityAIData = GetMapEntityAIData(entityID);
		if (entityAIData != null)
		{
			RecycleAIData(entityAIData);
			AIDataMap.Remove(entityID);
		}
	}

	/// <summary>
	/// Spreads instantiation over frames, five per frame: 40 disciple trees first, then 800 entity
	/// trees.
	/// </summary>
	public IEnumerator PreGenerateAI()
	{
		EntityAICount = 0;
		DiscipleAICount = 0;
		while (DiscipleAICount < MaxUpdateID)
		{
			for (int i = 0; i < 5; ++i)
			{
				MapEntityAIData ai = GenerateEntityAI(true);
				DiscipleAIStack.Push(ai);
			}
			yield return null;
		}

		while (EntityAICount < 800)
		{
			for (int i = 0; i < 5; ++i)
			{
				MapEntityAIData ai = GenerateEntityAI(false);
				EntityAIStack.Push(ai);
			}
			yield return null;
		}
	}

	private MapEntityAIData GenerateEntityAI(bool isDisciple)
	{
		if (isDisciple)
		{
			DiscipleAICount++;
		}
		else
		{
			EntityAICount++;
		}
		var entityAIgo = Singleton<ResourcesManager>.Instance.GetInstance(isDisciple ? DiscipleAIPrefab : EntityAIPrefab, string.Empty) as GameObject;
		entityAIgo.transform.SetParent(mBehaviorManagerTrans);
		var entityAx = new MapEntityAIData { AITree = entityAIgo.GetComponent<BehaviorTree>() };
		entityAx.AITree.EnableBehavior();
		entityAx.EntityAI = new MapEntityAI
		{
			NavigationList = new List<NavigationStep>(),
			IntArgs = new Dictionary<int, int>(),
			StringArgs = new Dictionary<int, string>()
		};
		return entityAx;
	}

	private MapEntityAIData GenerateAIData(EntityAIType entityAIType, MapEntityData entity, Character chr)
	{
		//EntityAI
		MapEntityAIData entityAX;
		if (entityAIType == EntityAIType.Entity)
		{
			// A popped entry is reset again so its tree restarts with empty args. Releasing is
			// cleared because recycling set it.
			if (EntityAIStack.Count > 0)
			{
				entityAX = EntityAIStack.Pop();
				entityAX.Reset();
				entityAX.EntityAI.Releasing = false;
			}
			else
			{
				entityAX = GenerateEntityAI(false);
			}
		}
		else
		{
			if (DiscipleAIStack.Count > 0)
			{
				entityAX = DiscipleAIStack.Pop();
				entityAX.Reset();
				entityAX.EntityAI.Releasing = false;
			}
			else
			{
				entityAX = GenerateEntityAI(true);
			}
		}

		{
			var sb = Util.GetStringBuilder();
			// Names the tree type_entityID_chrID_name so a live tree can be identified. Reset
			// renames it back to recycled.
			sb.AppendFormat("{0}_{1}_{2}_{3}", entityAIType, entity.ID, chr.ID, chr.GetName());
			entityAX.AITree.name = sb.ToString();
			Util.RecycleStringBuiler(sb);

			entityAX.EntityAI.AIType = entityAIType;
			entityAX.EntityAI.EntityID = entity.ID;
			// AddEntityAI wraps NextUpdateID afterwards. For example, NextUpdateID 40 gives this
			// AI bucket 40 and the next one bucket 1.
			entityAX.EntityAI.UpdateID = NextUpdateID++;

			// The tree's AIData variable is created once and re-initialised on every reuse, so
			// tasks always read the current owner through it.
			var sharedHealingEntityData = entityAX.AITree.GetVariable("AIData") as SharedAIData;
			if (sharedHealingEntityData.Value == null)
			{
				sharedHealingEntityData.Value = new AIData();
			}
			sharedHealingEntityData.Value.Init(entityAX.EntityAI, chr, entity as CharacterEntity);
		}

		entityAX.Using = true;

		return entityAX;
	}

	private void RecycleAIData(MapEntityAIData entityAIData)
	{
		entityAIData.EntityAI.Releasing = true;
		entityAIData.Reset();
		if (entityAIData.EntityAI.AIType == EntityAIType.Entity)
		{
			EntityAIStack.Push(entityAIData);
		}
		else
		{
			DiscipleAIStack.Push(entityAIData);
		}
	}

	public bool HaveFlag(AIFlag aIFlag)
	{
		// True only when every bit of the given flag is set. AIFlag.None therefore always passes.
		return (mAIFlag & aIFlag) == aIFlag;
	}

	public void AddEntityAI(string entityID, EntityAIType aiType)
	{
		if (AIDataMap.TryGetValue(entityID, out MapEntityAIData aix))
		{
			// A different type needs a tree from the other pool, so the old entry is recycled. The
			// same type keeps the existing AI untouched.
			if (aix.EntityAI.AIType != aiType)
			{
				RemoveEntityAIData(entityID);
			}
			else
			{
				return;
			}
		}

		var entity = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(entityID);
		// Only human characters get an AI; other entities are ignored without notice.
		if (entity == null || entity.GetEntityType() != MapEntityType.Character)
		{
			return;
		}

		var chr = entity.GetTarget<Character>();
		if (chr == null || !chr.IsHuman())
		{
			return;
		}

		MapEntityAIData data = GenerateAIData(aiType, entity, chr);
		AIDataMap[entityID] = data;

		if (NextUpdateID > MaxUpdateID)
		{
			NextUpdateID = 1;
		}
	}

	public MapEntityAI GetMapEntityAI(string entityID)
	{
		if (!string.IsNullOrEmpty(entityID) && AIDataMap.TryGetValue(entityID, out MapEntityAIData data))
		{
			return data.EntityAI;
		}
		return null;
	}

	public MapEntityAIData GetMapEntityAIData(string entityID)
	{
		if (!string.IsNullOrEmpty(entityID))
		{
			AIDataMap.TryGetValue(entityID, out MapEntityAIData data);
			return data;
		}
		return null;
	}

	public bool HaveAI(string entityID)
	{
		if (!string.IsNullOrEmpty(entityID))
		{
			return AIDataMap.ContainsKey(entityID);
		}

		return false;
	}

	private void LateGameUpdate()
	{
		ElapsedTime += SingletonMonoBehaviour<TimeModel>.Instance.DeltaGameTime;
		// A pass runs once at least 0.5 game time has built up. For example, deltas of 0.3 then
		// 0.4 run on the second call and reset the total to 0.
		if (ElapsedTime < 0.5f)
		{
			return;
		}
		ElapsedTime = 0f;

		mAIFlag = AIFlag.None;

		// Matching entries are copied first because RemoveEntityAIData below removes from
		// AIDataMap, which would break a foreach over it.
		using (ListPool<MapEntityAIData>.Block(out List<MapEntityAIData> entityAIDatas))
		{
			foreach (var pair in AIDataMap)
			{
				if (pair.Value.EntityAI.UpdateID == CurUpdateID)
				{
					entityAIDatas.Add(pair.Value);
				}
			}

			foreach (var entityAIData in entityAIDatas)
			{
				MapEntityAI entityAI = entityAIData.EntityAI;
				BehaviorTree entityTree = entityAIData.AITree;
				if (!entityAIData.Using)
				{
					continue;
				}

				MapEntityData entity = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(entityAI.EntityID);
				// Entities that have vanished or are no longer human characters lose their AI
				// here, on their bucket's pass.
				if (entity == null || entity.GetEntityType() != MapEntityType.Character)
				{
					RemoveEntityAIData(entityAI.EntityID);
					continue;
				}

				Character chr = entity.GetTarget<Character>();
				if (chr == null || !chr.IsHuman())
				{
					RemoveEntityAIData(entityAI.EntityID);
					continue;
				}

				// A PauseAI temp value, whatever its number, stops ticking and forces Normal
				// status without restarting the tree.
				if (!entity.TryGetTempValue(EntityTempValue.PauseAI, out int pause))
				{
					if (entityAI.AIType == EntityAIType.Entity)
					{
						if (CanRunEntityAI(entityAI, entity, chr))
						{
							entityAI.Running = true;
							BehaviorManager.instance.Tick(entityTree);

							if (!SingletonMonoBehaviour<MapEntityModel>.Instance.IsFollower(entity.ID))
							{
								UpdateEntityProperty(entityAI, chr);
							}
						}
						else
						{
							// Running marks the change: the tree restarts once when the AI stops
							// being allowed to run, not on every blocked pass.
							if (entityAI.Running)
							{
								entityAI.Running = false;
								BehaviorManager.instance.RestartBehavior(entityTree);
							}
						}
					}
					else
					{
						if (CanRunDiscipleAI(entityAI, entity, chr))
						{
							entityAI.Running = true;
							BehaviorManager.instance.Tick(entityTree);
						}
						else
						{
							if (entityAI.Running)
							{
								entityAI.Running = false;
								BehaviorManager.instance.RestartBehavior(entityTree);
							}
						}
					}
				}
				else
				{
					entityAI.SwitchStatus(AIStatus.Normal);
				}
			}
		}

		CurUpdateID++;
		if (CurUpdateID > MaxUpdateID)
		{
			CurUpdateID = 1;
		}
	}

	/// <summary>
	/// Picks a random entity-type AI that can run, is not a follower, is away from the player's
	/// location and is not already a quest entity. Its relation to the leader must have no hatred,
	/// impression of at least 40000 and no relation list entries. It calls CanRunEntityAI, so the
	/// query can refill stats and reset status just as a pass does.
	/// </summary>
	public string GetAvailableRandomQuestEntityID()
	{
		using (ListPool<string>.Block(out List<string> randomEntityList))
		{
			foreach (var pair in AIDataMap)
			{
				MapEntityAI entityAI = pair.Value.EntityAI;

				MapEntityData entity = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(entityAI.EntityID);
				if (entity == null || entity.GetEntityType() != MapEntityType.Character)
				{
					continue;
				}

				Character chr = entity.GetTarget<Character>();
				if (chr == null || !chr.IsHuman())
				{
					continue;
				}

				if (!entity.TryGetTempValue(EntityTempValue.PauseAI, out int pause) && entityAI.AIType == EntityAIType.Entity)
				{
					if (CanRunEntityAI(entityAI, entity, chr)
						&& !SingletonMonoBehaviour<MapEntityModel>.Instance.IsFollower(entity.ID)
						&& entity.LocationID != SingletonMonoBehaviour<MapModel>.Instance.mUserData.LocationID
						&& !SingletonMonoBehaviour<RandomQuestModel>.Instance.IsQuestEntity(entity.ID))
					{
						ChrSocialData socialData = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(chr.ID);
						ChrRelation relation = socialData.GetRelation(SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID, true);
						if (relation != null && relation.Hatred <= 0 && relation.Impression >= 40000 && (relation.RelationList == null || relation.RelationList.Count == 0))
						{
							randomEntityList.Add(entity.ID);
						}
					}
				}
			}

			return randomEntityList.GetRandomValue();
		}
	}

	private bool CanRunEntityAI(MapEntityAI ai, MapEntityData entity, Character chr)
	{
		// Each refusal forces Normal status. Entities that are not moveable also get hunger and
		// stamina refilled to max and lose the Hungry and Tired modifiers on every check.
		if (!SingletonMonoBehaviour<RandomQuestModel>.Instance.IsEntityMoveable(entity.ID))
		{
			//任务实体，补满体力，不会自动进食
			chr.SetStatRawValue(CharacterPropertyType.Hunger, chr.GetMaxValue(CharacterPropertyType.Hunger));
			chr.SetStatRawValue(CharacterPropertyType.Stamina, chr.GetMaxValue(CharacterPropertyType.Stamina));
			chr.RemoveModifier(SingletonMonoBehaviour<ModifierModel>.Instance.GetStaticModifierID("Hungry"), true);
			chr.RemoveModifier(SingletonMonoBehaviour<ModifierModel>.Instance.GetStaticModifierID("Tired"), true);
			ai.SwitchStatus(AIStatus.Normal);
			return false;
		}
		else if (chr.IsJoinedSchool())
		{
			ai.SwitchStatus(AIStatus.Normal);
			return false;
		}
		else if (entity.State != EntityState.Normal)
		{
			ai.SwitchStatus(AIStatus.Normal);
			return false;
		}
		else
		{
			return true;
		}
	}

	/// <summary>
	/// A disciple runs only if it has joined a school, is neither a follower nor the leader, has
	/// work data, is off work or dispatched as None or Strike, and has Normal entity state. For
	/// example, OffWork false with Strike still reaches the state check. The leader case returns
	/// without touching status.
	/// </summary>
	private bool CanRunDiscipleAI(MapEntityAI ai, MapEntityData entity, Character chr)
	{
		if (!chr.IsJoinedSchool() || SingletonMonoBehaviour<MapEntityModel>.Instance.IsFollower(entity.ID))
		{
			ai.SwitchStatus(AIStatus.Normal);
			return false;
		}
		else if (chr.ID == SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID)
		{
			return false;
		}
		else
		{
			WorkData workData = SingletonMonoBehaviour<SchoolModel>.Instance.GetWorkData(chr.ID);
			if (workData == null)
			{
				ai.SwitchStatus(AIStatus.Normal);
				return false;
			}
			else if (!workData.OffWork
				&& workData.Dispatch != DispatchType.None && workData.Dispatch != DispatchType.Strike)
			{
				ai.SwitchStatus(AIStatus.Normal);
				return false;
			}
			else if (entity.State != EntityState.Normal)
			{
				ai.SwitchStatus(AIStatus.Normal);
				return false;
			}
			else
			{
				return true;
			}
		}
	}

	/// <summary>
	/// On each allowed pass, a Sleeping AI regains stamina while below max. Any other status spends
	/// stamina while it is above zero, and hunger drops while it is above zero.
	/// </summary>
	private void UpdateEntityProperty(MapEntityAI ai, Character chr)
	{
		int stamina = chr.GetCurrentValue(CharacterPropertyType.Stamina);
		if (ai.Status == AIStatus.Sleeping)
		{
			if (stamina < chr.GetMaxValue(CharacterPropertyType.Stamina))
			{
				chr.ChangeStatRawValue(CharacterPropertyType.Stamina, SingletonMonoBehaviour<MapEntityAIModel>.Instance.mGameData.RestStaminaRecover);
			}
		}
		else
		{
			if (stamina > 0)
			{
				chr.ChangeStatRawValue(CharacterPropertyType.Stamina, -SingletonMonoBehaviour<MapEntityAIModel>.Instance.mGameData.StaminaCost);
			}
		}

		int hunger = chr.GetCurrentValue(CharacterPropertyType.Hunger);
		if (hunger > 0)
		{
			chr.ChangeStatRawValue(CharacterPropertyType.Hunger, -SingletonMonoBehaviour<MapEntityAIModel>.Instance.mGameData.HungerCost);
		}
	}

	/// <summary>
	/// Chasing is refused while the map is moving, updating or teleporting, outside City and Suburd
	/// maps, and in regions marked ForbidAIChase.
	/// </summary>
	public static bool CanChasePlayer()
	{
		if (SingletonMonoBehaviour<MapModel>.Instance.IsMoving || SingletonMonoBehaviour<MapModel>.Instance.IsUpdating || SingletonMonoBehaviour<MapModel>.Instance.IsTeleporting)
		{
			return false;
		}

		var mapInfo = SingletonMonoBehaviour<MapModel>.Instance.GetCurLocation();
		if (mapInfo == null || (mapInfo.MapType != MapInfoType.City && mapInfo.MapType != MapInfoType.Suburd))
		{
			return false;
		}

		var regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetCurRegionInfo();
		if (regionInfo == null || regionInfo.CheckAttributes(RegionAttributes.ForbidAIChase))
		{
			return false;
		}

		return true;
	}
}

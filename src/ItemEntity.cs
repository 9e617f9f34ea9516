/*
 * Map entity for a stack of items lying in the world, linked by TargetID to an ItemData held by
 * ItemModel and cached in the private Target. ConvertTo and Export read and write the shared base
 * array plus the initial count and quality under keys "2" and "3". Init and UpdateTargetId resolve
 * Target; Reset deletes that item and generates a fresh one from the entity info, then moves the
 * entity back to its origin. PickUp, PackUp and PickedUpByNPC move the item into a backpack or
 * delete it, and once the stack is gone they clear the target with -1, mark the entity Dead and
 * hide it on the map.
 */
using System;
using System.Collections.Generic;
using System.Text;
using LitJson;
using UnityEngine;

public class ItemEntity : MapEntityData
{
	/// <summary>
	/// Builds the entity from saved JSON. MapEntityData.Convert fills the base fields, then keys
	/// "2" and "3" set InitialCount and InitialQuality, which stay 0 when absent. TempValues must
	/// exist before Convert runs because Convert adds saved temp values into it, and Convert calls
	/// UpdateTargetId, so Target is resolved from ItemModel while loading.
	/// </summary>
	public static ItemEntity ConvertTo(IJsonWrapper input)
	{
		ItemEntity itemEntity = new ItemEntity
		{
			m_IsPicked = false,
			TempValues = new Dictionary<int, int>()
		};
		MapEntityData.Convert(itemEntity, input);
		IJsonWrapper jsonWrapper;
		if (input.TryGetData("2", out jsonWrapper))
		{
			itemEntity.InitialCount = jsonWrapper.GetInt();
		}
		if (input.TryGetData("3", out jsonWrapper))
		{
			itemEntity.InitialQuality = jsonWrapper.GetInt();
		}
		return itemEntity;
	}

	/// <summary>
	/// Writes one JSON object: the base "0" and "1" properties, then count and quality under the
	/// keys ConvertTo reads.
	/// </summary>
	public override void Export(JsonStreamWriter writer)
	{
		writer.WriteObjectStart();
		base.Export(writer);
		writer.WritePropertyName("2");
		writer.Write(this.InitialCount);
		writer.WritePropertyName("3");
		writer.Write(this.InitialQuality);
		writer.WriteObjectEnd(true);
	}

	/// <summary>
	/// Clones through Extension.CloneObject; the clone gets a fresh empty TempValues only when this
	/// entity has none, so temp-value calls on the clone find a dictionary.
	/// </summary>
	public override MapEntityData CloneEntity()
	{
		ItemEntity result = Extension.CloneObject<ItemEntity>(this, false);
		if (this.TempValues == null)
		{
			result.TempValues = new Dictionary<int, int>();
		}
		return result;
	}

	/// <summary>
	/// Type 1 is the value MapEntityData.Scan checks to choose the item destruction message.
	/// </summary>
	public ItemEntity()
	{
		this.m_IsPicked = false;
		this.Type = 1;
	}

	/// <summary>
	/// count becomes InitialCount, the stack size Reset regenerates; the base constructor supplies
	/// empty location strings and TempValues.
	/// </summary>
	public ItemEntity(string id, string infoID, int targetID, int count = 1) : base(id, infoID, targetID)
	{
		this.m_IsPicked = false;
		this.Type = 1;
		this.InitialCount = count;
	}

	/// <summary>
	/// Prefers the live item's name. Without a resolved Target, it uses the Name text of the item
	/// info that the entity info's TargetID points to, or an empty string when either lookup fails.
	/// </summary>
	public override string GetName()
	{
		if (this.Target != null)
		{
			return this.Target.GetName();
		}
		MapEntityInfo entityInfo = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityInfo(this.InfoID);
		ItemInfo itemInfo;
		if (entityInfo != null && SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(entityInfo.TargetID, out itemInfo))
		{
			return itemInfo.GetText("Name");
		}
		return string.Empty;
	}

	/// <summary>
	/// An amount of exactly 1 shows the plain name; any other amount uses the item's full name.
	/// Returns empty when no Target is resolved.
	/// </summary>
	public override string GetFullName()
	{
		ItemData target = this.Target;
		if (target == null)
		{
			return string.Empty;
		}
		if (target.Amount == 1)
		{
			return target.GetName();
		}
		return target.GetFullName();
	}

	/// <summary>
	/// Builds the editor label from the item name, or a red placeholder when the entity info or
	/// item info is missing, followed by InitialCount. A nonzero ModID uses a format whose {2}
	/// placeholder puts a green tag before the name.
	/// </summary>
	public override string GetEditorName()
	{
		MapEntityInfo entityInfo = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityInfo(this.InfoID);
		ItemInfo itemInfo;
		string text = (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo((entityInfo != null) ? entityInfo.TargetID : null, out itemInfo) ? itemInfo.GetText("Name") : null);
		if (text == null)
		{
			text = "<color=#ff0000>已丢失实体</color>";
		}
		if (this.ModID == 0UL)
		{
			return Singleton<LocalizationManager>.Instance.Format("{0} <数量{1}>", text, this.InitialCount.ToString());
		}
		return Singleton<LocalizationManager>.Instance.Format("{2} {0} <数量{1}>", new object[]
		{
			text,
			this.InitialCount.ToString(),
			"<color=#00ff00>模组</color>"
		});
	}

	/// <summary>
	/// A non-empty CustomDesc overrides the item's own description; returns null, not empty, when
	/// no Target exists.
	/// </summary>
	public override string GetDesc()
	{
		if (!string.IsNullOrEmpty(this.CustomDesc))
		{
			return this.CustomDesc;
		}
		ItemData target = this.Target;
		if (target == null)
		{
			return null;
		}
		return target.GetDesc();
	}

	/// <summary>
	/// Stores the ID and re-resolves Target from ItemModel, keeping the two in step; the pickup
	/// paths pass -1 to detach the item.
	/// </summary>
	public override void UpdateTargetId(int targetId)
	{
		this.TargetID = targetId;
		this.Target = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(this.TargetID);
	}

	/// <summary>
	/// Returns Target cast to T, or null when T does not match or no target is set.
	/// </summary>
	public override T GetTarget<T>()
	{
		return this.Target as T;
	}

	/// <summary>
	/// Resolves Target first; when ItemModel has no such item, the base initialisation that sets
	/// the starting State is skipped.
	/// </summary>
	public override void Init(bool firstTime, bool randomBackpack = true)
	{
		this.Target = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(this.TargetID);
		if (this.Target == null)
		{
			return;
		}
		base.Init(firstTime, randomBackpack);
	}

	/// <summary>
	/// Restores the starting condition. It clears the picked flag, then base.Reset clears all temp
	/// values. It deletes the current item, generates InitialCount items of InitialQuality from the
	/// entity info's TargetID and links the first generated item. Non-dynamic entities then move
	/// back to their origin location and region.
	/// </summary>
	public override void Reset(bool updateShowState)
	{
		this.m_IsPicked = false;
		base.Reset(updateShowState);
		if (this.Target != null)
		{
			SingletonMonoBehaviour<ItemModel>.Instance.DeleteItem(this.Target, ItemStorageType.None);
		}
		List<ItemData> list;
		// The pooled list is only borrowed for generation and is returned when the using block
		// ends.
		using (ListPool<ItemData>.Block(out list))
		{
			MapEntityInfo entityInfo = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityInfo(this.InfoID);
			SingletonMonoBehaviour<ItemModel>.Instance.GenerateItemDataFromInfo(entityInfo.TargetID, list, this.InitialCount, this.InitialQuality);
			this.UpdateTargetId(list[0].ID);
		}
		if (!this.Dynamic)
		{
			SingletonMonoBehaviour<MapModel>.Instance.MoveEntity(this.OriginLocationID, this.OriginRegionID, this);
		}
		if (updateShowState)
		{
			this.UpdateShowState(false);
		}
	}

	/// <summary>
	/// Only non-dynamic entities are moved; dynamic ones stay where they are.
	/// </summary>
	public override void ReturnHome()
	{
		if (!this.Dynamic)
		{
			SingletonMonoBehaviour<MapModel>.Instance.MoveEntity(this.OriginLocationID, this.OriginRegionID, this);
		}
	}

	/// <summary>
	/// Base Scan may reset the entity or queue its destruction; afterwards an entity still in
	/// Normal or Hide re-evaluates visibility with time-table resets allowed.
	/// </summary>
	public override void Scan()
	{
		base.Scan();
		if (this.State == EntityState.Normal || this.State == EntityState.Hide)
		{
			this.UpdateShowState(true);
		}
	}

	public override MapEntityType GetEntityType()
	{
		return MapEntityType.Item;
	}

	/// <summary>
	/// Moves as many units into the backpack inventory as the remaining load allows and logs the
	/// result. The first attempt also raises entity events that can cancel the pickup.
	/// </summary>
	public void PickUp()
	{
		bool isFirstTime;
		// The flag is set before any check below, so a refused or cancelled first attempt still
		// uses up the one-time event firing.
		if (!this.m_IsPicked)
		{
			isFirstTime = true;
			this.m_IsPicked = true;
		}
		else
		{
			isFirstTime = false;
		}
		int value;
		// Any PlaceFlag temp value, whatever its value, blocks the pickup with a message; such
		// items get the PackUp interaction instead.
		if (this.TryGetTempValue(EntityTempValue.PlaceFlag, out value))
		{
			string text = Singleton<LocalizationManager>.Instance.GetText(ConstText.NotAllowPick);
			SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.System, text);
			return;
		}
		ItemInfo itemInfo;
		// A missing Target or unknown item info stops the pickup without a message.
		if (!SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(this.Target?.InfoID, out itemInfo))
		{
			return;
		}
		// Raises entity event 8 to both the any-entity and the specific-entity handlers, the
		// second even when the first already returned true. Either returning true cancels the
		// pickup, after the context is recycled.
		if (isFirstTime)
		{
			bool flag = false;
			Context context = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
			context.SetIntArg(ContextArgType.TriggerMapEntityEvent, 8);
			context.SetObjectArg(ContextArgType.TriggerMapEntity, this);
			context.SetIntArg(ContextArgType.TriggerPlayer, SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID);
			if (SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(CustomFunctionType.AnyEntityEvent, context))
			{
				flag = true;
			}
			if (SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(CustomFunctionType.SpecificEntityEvent, context))
			{
				flag = true;
			}
			SingletonMonoBehaviour<ContextModel>.Instance.Recycle(context);
			if (flag)
			{
				return;
			}
		}
		string unitName = itemInfo.GetUnitName();
		string name = this.Target.GetName();
		int amount = this.Target.Amount;
		int property = this.Target.GetProperty(ItemProperty.Weight, true);
		// num is how many units fit: remaining load divided by the unit weight, rounded down.
		// Example: max 50, current 38, weight 5 gives 12 / 5 = 2. Weightless items take the whole
		// stack.
		int num;
		if (property > 0)
		{
			num = (SingletonMonoBehaviour<ItemModel>.Instance.MaxBackpackLoad - SingletonMonoBehaviour<ItemModel>.Instance.CurrentBackpackLoad) / property;
		}
		else
		{
			num = amount;
		}
		// Zero or negative room, for example a backpack already at or over its limit, logs a
		// failure and leaves the entity unchanged.
		if (num <= 0)
		{
			string text2 = Singleton<LocalizationManager>.Instance.GetText(ConstText.FailedPickingForOverload);
			text2 = text2.ReplaceParam("ITEM", this.Target.GetName());
			SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, text2);
			return;
		}
		SingletonMonoBehaviour<ItemModel>.Instance.Inventory.AddItem(InventoryType.Backpack, this.Target, num, MsgShowType.None);
		// A partial pickup keeps the entity on the map and asks the view to refresh it. A full
		// pickup detaches the item, marks the entity Dead and lets CheckToReset schedule a reset
		// or destruction.
		if (amount > num)
		{
			EventDispatcher.Broadcast<string>("Map.RefreshEntityItem", this.ID);
		}
		else
		{
			this.UpdateTargetId(-1);
			this.State = EntityState.Dead;
			this.CheckToReset();
			EventDispatcher.Broadcast<string, bool>("Map.ShowEntity", this.ID, false);
		}
		// Clamped only for the log text, so the message reports at most the stack size.
		if (num > amount)
		{
			num = amount;
		}
		// Builds "count + unit + name" with a pooled builder, which is recycled after formatting.
		StringBuilder stringBuilder = Custom.Util.GetStringBuilder();
		stringBuilder.Append(num.ToString()).Append(unitName).Append(name);
		string text3 = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.PickItemMsg, new object[]
		{
			stringBuilder.ToString()
		});
		SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, text3);
		Custom.Util.RecycleStringBuiler(stringBuilder);
	}

	/// <summary>
	/// Packs an item back into the backpack. A consumable item loses one AvailableTimes use and
	/// breaks at zero, in which case it is deleted instead. In both cases the entity is destroyed
	/// immediately instead of going through CheckToReset.
	/// </summary>
	public void PackUp(bool byPlayer)
	{
		ItemData target = this.Target;
		ItemInfo itemInfo;
		if (!SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(target.InfoID, out itemInfo))
		{
			return;
		}
		bool flag = false;
		if (!itemInfo.CheckAttributes(ItemInfoAttributes.NonConsumable))
		{
			// Example: 1 remaining use gives 0, so the item breaks; 3 gives 2, which is stored
			// back on the item.
			int num = target.GetProperty(ItemProperty.AvailableTimes, true) - 1;
			if (num <= 0)
			{
				flag = true;
			}
			else
			{
				target.SetProperty(ItemProperty.AvailableTimes, num);
			}
		}
		if (!flag)
		{
			SingletonMonoBehaviour<ItemModel>.Instance.Inventory.AddItem(InventoryType.Backpack, target, target.Amount, MsgShowType.None);
			string text = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.PackItemText, new object[]
			{
				target.GetName()
			});
			SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, text);
		}
		else
		{
			SingletonMonoBehaviour<ItemModel>.Instance.DeleteItem(this.Target, ItemStorageType.None);
			string text2 = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.PackItemBroken, new object[]
			{
				target.GetName()
			});
			SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, text2);
		}
		// From here on the code uses the local target captured at the start, because this clears
		// Target.
		this.UpdateTargetId(-1);
		this.State = EntityState.Dead;
		SingletonMonoBehaviour<MapEntityModel>.Instance.DestructEntityImmediate(this, EntityDestructType.Dead, true);
		EventDispatcher.Broadcast<string, bool>("Map.ShowEntity", this.ID, false);
		// When the player packs an item whose info has a RestLevel property, travel to the item's
		// recorded origin map and region. An unknown region falls back to that map's start region,
		// and an unknown map to the game's start location.
		if (byPlayer && itemInfo.Properties.ContainsKey("RestLevel"))
		{
			string locationID;
			target.TryGetCustomStringValue(ItemStringValueType.OriginMap, out locationID);
			string regionID;
			target.TryGetCustomStringValue(ItemStringValueType.OriginRegion, out regionID);
			if (SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(locationID, regionID) == null)
			{
				MapInfo mapInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(locationID);
				if (mapInfo != null)
				{
					regionID = mapInfo.StartRegionID;
				}
				else
				{
					locationID = SingletonMonoBehaviour<MapModel>.Instance.mGameData.StartLocationID;
					regionID = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(locationID).StartRegionID;
				}
			}
			SingletonMonoBehaviour<MapModel>.Instance.MoveTo(locationID, regionID, true, true);
		}
	}

	/// <summary>
	/// Transfers the whole stack into the character's writable backpack list, then detaches, marks
	/// Dead and runs CheckToReset like a full pickup.
	/// </summary>
	public void PickedUpByNPC(CharacterEntity characterEntity)
	{
		ItemData target = this.Target;
		List<int> backpackList = characterEntity.GetBackpackList(false);
		SingletonMonoBehaviour<ItemModel>.Instance.MoveItem(target, target.Amount, null, backpackList, false);
		this.UpdateTargetId(-1);
		this.State = EntityState.Dead;
		this.CheckToReset();
		EventDispatcher.Broadcast<string, bool>("Map.ShowEntity", this.ID, false);
	}

	/// <summary>
	/// Releases only the linked item and does nothing when no Target is resolved.
	/// </summary>
	public override void Release(bool isDead)
	{
		ItemData target = this.Target;
		if (target == null)
		{
			return;
		}
		target.Release();
	}

	/// <summary>
	/// Filters the global item interaction list. An interaction qualifies when the entity has its
	/// required property, lacks its exclusive property, and every bit of its current State lies
	/// within AvailableState.
	/// </summary>
	public override void GetGeneralInteractions(List<GeneralInteraction> interactions)
	{
		using (IEnumerator<int> enumerator = SingletonMonoBehaviour<MapInteractionModel>.Instance.mGameData.ItemInteractionList.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				int id = enumerator.Current;
				GeneralInteraction generalInteraction = SingletonMonoBehaviour<MapInteractionModel>.Instance.GetGeneralInteraction(id);
				if (generalInteraction != null)
				{
					if (this.HasProperty(generalInteraction.RequiredProperty))
					{
						// Example: State Hide passes against an AvailableState of Normal|Hide but
						// fails against Normal alone.
						if ((generalInteraction.AvailableState & this.State) == this.State)
						{
							if (!this.HasProperty(generalInteraction.ExclusiveProperty))
							{
								if (generalInteraction.Type != GeneralInteractionType.PackUp)
								{
									interactions.Add(generalInteraction);
								}
								else
								{
									// PackUp is offered only for items carrying a PlaceFlag temp
									// value, which PickUp in turn refuses.
									int num;
									if (this.TryGetTempValue(EntityTempValue.PlaceFlag, out num))
									{
										interactions.Add(generalInteraction);
									}
								}
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Starts with the entity info's own special interactions from the base, then appends global
	/// interactions attached to items whose state mask and CanShow test pass.
	/// </summary>
	public override void GetSpecialInteractions(List<string> interactions)
	{
		base.GetSpecialInteractions(interactions);
		using (IEnumerator<string> enumerator = SingletonMonoBehaviour<MapInteractionModel>.Instance.GlobalInteractionList.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				string functionID = enumerator.Current;
				SpecialInteraction specialInteraction = SingletonMonoBehaviour<MapInteractionModel>.Instance.GetSpecialInteraction(functionID);
				if (specialInteraction.IsAttachType(InteractionGlobalAttachType.Item) && (specialInteraction.AvailableState & this.State) == this.State && specialInteraction.CanShow())
				{
					interactions.Add(functionID);
				}
			}
		}
	}

	/// <summary>
	/// Set by the first PickUp call and cleared by Reset; only the first pickup raises entity
	/// events.
	/// </summary>
	private bool m_IsPicked;

	/// <summary>
	/// Live item resolved from ItemModel by TargetID; null when ItemModel returns none for that ID.
	/// </summary>
	private ItemData Target;

	/// <summary>
	/// Stack size that Reset regenerates; saved under JSON key "2".
	/// </summary>
	public int InitialCount;

	/// <summary>
	/// Quality passed to item generation on Reset; saved under key "3".
	/// </summary>
	public int InitialQuality;
}

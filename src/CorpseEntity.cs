/*
 * Represents a corpse on the map and keeps the IDs of the items it holds. It saves them under JSON
 * key "2" and loads them back in ConvertTo. Its CorpseData is looked up from CorpseModel by
 * TargetID in Init or UpdateTargetId, and names and descriptions come from that data. On the first
 * Init the dead character's equipped items move into the backpack, sorted by weight. Scan drives
 * decay against the game clock, counted in quarters, and Release deletes every held item.
 */
using System;
using System.Collections.Generic;
using LitJson;

public class CorpseEntity : MapEntityData
{
    public List<int> BackPackList;
    private CorpseData Target;

    public static CorpseEntity ConvertTo(IJsonWrapper input)
    {
        // Both collections are created before Convert runs, so they are non-null even when the
        // input lacks backpack data.
        CorpseEntity corpse = new CorpseEntity
        {
            TempValues = new Dictionary<int, int>(),
            BackPackList = new List<int>()
        };
        Convert(corpse, input);

        // Backpack IDs are read only when key "2" holds an array; any other shape leaves the list
        // empty.
        if (input.TryGetData("2", out var data))
        {
            if (data.IsArray)
            {
                foreach (IJsonWrapper item in data)
                {
                    corpse.BackPackList.Add(item.GetInt());
                }
            }
        }
        return corpse;
    }

    public override void Export(JsonStreamWriter writer)
    {
        // The object is opened and closed here, around base.Export, so the base fields and the
        // backpack share one JSON object.
        writer.WriteObjectStart();
        base.Export(writer);

        // A null or empty backpack omits key "2" entirely, and ConvertTo then yields an empty
        // list, so the content round-trips unchanged.
        if (BackPackList != null && BackPackList.Count > 0)
        {
            writer.WritePropertyName("2");
            writer.WriteArrayStart();
            foreach (var item in BackPackList)
            {
                writer.Write(item);
            }
            writer.WriteArrayEnd();
        };

        writer.WriteObjectEnd();
    }

    public override MapEntityData CloneEntity()
    {
        // CloneObject makes the copy. The checks below only give the clone fresh collections where
        // this entity's own are null.
        var newEntityData = this.CloneObject();
        if (TempValues == null)
        {
            newEntityData.TempValues = new Dictionary<int, int>();
        }
        if (BackPackList == null)
        {
            newEntityData.BackPackList = new List<int>();
        }
        return newEntityData;
    }

    public CorpseEntity()
    {
        Type = 3;
    }

    public CorpseEntity(string id, string infoID, int targetID, List<int> backpack) : base(id, infoID, targetID)
    {
        Type = 3;
        // The incoming list is copied element by element, so later changes to the caller's list do
        // not reach this corpse.
        BackPackList = new List<int>();
        if (backpack != null)
        {
            BackPackList.AddRange(backpack);
        }
    }

    public override string GetName()
    {
        // Names come from Target, so they stay null until Init or UpdateTargetId has resolved it.
        return Target?.GetName();
    }

    public override string GetFullName()
    {
        return Target?.GetFullName();
    }

    public override string GetEditorName()
    {
        return string.Empty;
    }

    public override string GetDesc()
    {
        // A non-empty CustomDesc takes precedence over the corpse data's description.
        if (!string.IsNullOrEmpty(CustomDesc))
        {
            return CustomDesc;
        }
        return Target?.GetDesc();
    }

    public override void UpdateTargetId(int targetId)
    {
        TargetID = targetId;
        // Target is looked up again on every id change, so decay, names and interactions follow
        // the new id.
        Target = SingletonMonoBehaviour<CorpseModel>.Instance.GetCorpseData(TargetID);
    }

    public override T GetTarget<T>()
    {
        // Returns null when Target is unresolved or is not a T.
        return Target as T;
    }

    public override List<int> GetBackpackList(bool readOnly)
    {
        // readOnly is ignored; callers get the live list, so their edits change the corpse's
        // contents.
        return BackPackList;
    }

    public override void Reset(bool updateShowState)
    {
        base.Reset(updateShowState);
    }

    public override void ReturnHome()
    {

    }

    public override void Scan()
    {
        Decay();
    }

    private void Decay()
    {
        CorpseData corpse = Target;
        // When no corpse data is resolved, the entity is queued for destruction instead of
        // decaying.
        if (corpse == null)
        {
            SingletonMonoBehaviour<MapEntityModel>.Instance.AddToDestructionList(ID);
            return;
        }
        if (corpse.StopDecay)
        {
            return;
        }
        // Nothing happens until game time reaches NextDecayTime; with NextDecayTime 40 and
        // TotalQuarters 39, the scan returns early.
        int totalQuarters = SingletonMonoBehaviour<TimeModel>.Instance.mUserData.TotalQuarters;
        if (totalQuarters < corpse.NextDecayTime)
        {
            return;
        }
        string msg;
        // A false result from corpse.Decay queues the entity for destruction. A true result keeps
        // it, and when the player is present its map item is refreshed.
        bool destroy = corpse.Decay(out msg);
        if (!destroy)
        {
            SingletonMonoBehaviour<MapEntityModel>.Instance.AddToDestructionList(ID);
        }
        // The refresh and the record message happen only at the player's location and region, so
        // decay elsewhere is silent.
        if (SingletonMonoBehaviour<MapModel>.Instance.IsPlayerPosition(LocationID, RegionID))
        {
            if (destroy)
            {
                EventDispatcher.Broadcast("Map.RefreshEntityItem", ID);
            }
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, msg);
        }
    }

    public override void Init(bool firstTime, bool randomBackpack)
    {
        // If no corpse data exists, base Init and the equipment transfer are skipped; the next
        // Scan then queues the entity for destruction.
        Target = SingletonMonoBehaviour<CorpseModel>.Instance.GetCorpseData(TargetID);
        if (Target == null)
        {
            return;
        }
        base.Init(firstTime, randomBackpack);
        // Each equipped item loses its WearerID and joins the backpack. The EquipMap is then
        // cleared, so no item stays both equipped and in the corpse.
        if (firstTime)
        {
            var chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(Target.ChrID);
            foreach (int itemID in chr.EquipMap.Values)
            {
                var itemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(itemID);
                itemData.RemoveProperty(ItemProperty.WearerID);
                BackPackList.Add(itemID);
            }
            chr.EquipMap.Clear();
            BackPackList.Sort(SortBackpack);
        }
    }

    private int SortBackpack(int itemID1, int itemID2)
    {
        ItemData itemData1 = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(itemID1);
        ItemData itemData2 = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(itemID2);
        // Items are ordered by ascending Weight property, lightest first.
        return itemData1.GetProperty(ItemProperty.Weight).CompareTo(itemData2.GetProperty(ItemProperty.Weight));
    }

    public override MapEntityType GetEntityType()
    {
        return MapEntityType.Corpse;
    }

    public override void Release(bool isDead)
    {
        // The items are deleted from ItemModel, not only unlisted here. The list is then cleared
        // so no stale IDs remain.
        foreach (int itemId in BackPackList)
        {
            SingletonMonoBehaviour<ItemModel>.Instance.DeleteItem(itemId);
        }
        BackPackList.Clear();
        Target?.Release();
    }

    public override void GetGeneralInteractions(List<GeneralInteraction> interactions)
    {
        foreach (int id in SingletonMonoBehaviour<MapInteractionModel>.Instance.mGameData.CorpseInteractionList)
        {
            GeneralInteraction interaction = SingletonMonoBehaviour<MapInteractionModel>.Instance.GetGeneralInteraction(id);
            if (interaction == null)
            {
                continue;
            }
            if (interaction.Type == GeneralInteractionType.Decapitate && (Target.Gender == 2 || Target.Gender == 4))
            {
                continue;
            }
            // An interaction is offered when the entity has the required property and lacks the
            // exclusive one. Every bit of State must also appear in AvailableState: State 0b0100
            // passes with 0b0110 but fails with 0b0011.
            if (HasProperty(interaction.RequiredProperty) && ((interaction.AvailableState & State) == State) && !HasProperty(interaction.ExclusiveProperty))
            {
                interactions.Add(interaction);
            }
        }
    }

    public override void GetSpecialInteractions(List<string> interactions)
    {
        base.GetSpecialInteractions(interactions);
        // Global special interactions attached to corpses are appended after the base ones,
        // filtered by the same state mask and by CanShow.
        foreach (string id in SingletonMonoBehaviour<MapInteractionModel>.Instance.GlobalInteractionList)
        {
            SpecialInteraction interaction = SingletonMonoBehaviour<MapInteractionModel>.Instance.GetSpecialInteraction(id);
            if (interaction.IsAttachType(InteractionGlobalAttachType.Corpse) && ((interaction.AvailableState & State) == State))
            {
                if (!interaction.CanShow())
                {
                    continue;
                }
                interactions.Add(id);
            }
        }
    }

    public void PickAllItem()
    {
        // The loop runs backwards so that RemoveAt(i) never shifts entries not yet visited.
        for (int i = BackPackList.Count - 1; i >= 0; i--)
        {
            int itemID = BackPackList[i];
            var itemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(itemID);
            if (itemData == null)
            {
                continue;
            }
            if (!SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemData.InfoID, out var info))
            {
                continue;
            }
            int amount = itemData.Amount;
            int weight = itemData.GetProperty(ItemProperty.Weight);
            // For weighted items, amount becomes how many fit in the remaining load: max 100,
            // current 85, weight 4 gives 3. Weightless items offer their whole stack.
            if (weight > 0)
            {
                amount = (SingletonMonoBehaviour<ItemModel>.Instance.MaxBackpackLoad - SingletonMonoBehaviour<ItemModel>.Instance.CurrentBackpackLoad) / weight;
            }
            // As soon as one item cannot fit, the method returns, leaving it and all lower-index
            // entries in the corpse.
            if (amount <= 0)
            {
                return;
            }
            if (amount > itemData.Amount)
            {
                amount = itemData.Amount;
            }
            // Only a full take removes the ID; a partial take leaves the entry, and AddItem
            // receives just the fitting amount.
            if (amount >= itemData.Amount)
            {
                BackPackList.RemoveAt(i);
            }
            SingletonMonoBehaviour<ItemModel>.Instance.Inventory.AddItem(InventoryType.Backpack, itemData, amount, MsgShowType.Record);
        }
    }
}

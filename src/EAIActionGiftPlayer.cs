/*
 * Behavior-tree action in which an AI character sends a gift to a character it is close to.
 * GetGiftGivingChrID picks the recipient from the giver's relation map. OnUpdate then builds an
 * affordable pool from the gift tiers, picks one item at random, and either takes it from the
 * giver's backpack or generates it. The local function beg charges the price for a generated item,
 * moves the gift into the recipient's backpack or vault, writes social records for both sides and
 * starts the giver's cooldowns. The task returns Failure when there is no recipient or no
 * affordable gift.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

public class EAIActionGiftPlayer : Action
{
    /// <summary>
    /// Shared blackboard data; each step reads the acting map entity, its character and its AI
    /// through Value.
    /// </summary>
    public SharedAIData mAIData;

    public override TaskStatus OnUpdate()
    {
        var entity = mAIData.Value.AIEntity;
        var ai = mAIData.Value.AI;
        var chr = mAIData.Value.AIChr;
        // The recipient is looked up first, so a missing recipient ends the task before any item
        // or money is touched.
        var targetChrID = GetGiftGivingChrID();
        var targetChr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(targetChrID);

        // 如果目标角色不存在则终止
        if (targetChr == null)
        {
            return TaskStatus.Failure;
        }

        var money = entity.GetMoney();
        // The tier count grows by one every three ranks: rank 0 to 2 scans tier 0 only, and rank 7
        // gives 7 / 3 + 1 = 3, so tiers 0, 1 and 2 are scanned. GiftList must hold at least that
        // many tiers.
        var level = chr.GetRank() / 3 + 1;
        using (ListPool<ItemInfo>.Block(out var giftList))
        {
            for (var index = 0; index < level; index++)
            {
                var itemArr = SingletonMonoBehaviour<MapEntityAIModel>.Instance.mGameData.GiftList[index];
                foreach (var itemStr in itemArr)
                {
                    if (!SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemStr, out var itemInfo)) continue;
                    // Unknown item strings are skipped and the scan goes on. The first item whose
                    // Value exceeds the giver's money ends that tier's scan, so items listed after
                    // it are never offered.
                    if (money < itemInfo.GetProperty(ItemProperty.Value)) break;
                    giftList.Add(itemInfo);
                }
            }

            // With an empty pool the task falls through to Failure and nothing changes.
            if (giftList.Count > 0)
            {
                //如果目标在旅行就移动到玩家所在位置
                var workData = SingletonMonoBehaviour<SchoolModel>.Instance.GetWorkData(targetChr.ID);
                if (workData.Dispatch == DispatchType.Travel)
                {
                    entity.MoveTo(-1, SingletonMonoBehaviour<MapModel>.Instance.mUserData.LocationID,
                        SingletonMonoBehaviour<MapModel>.Instance.mUserData.RegionID);
                }

                // One item is drawn at random from the combined pool of all scanned tiers.
                var itemInfo = giftList.GetRandomValue();
                using (ListPool<ItemData>.Block(out var giftItemList))
                {
                    var hasItem = false;
                    // A copy already in the giver's backpack is given instead of a purchase.
                    // hasItem records this, so beg skips the charge and moves the item out of the
                    // backpack.
                    if (chr.Backpack != null)
                    {
                        foreach (var id in chr.Backpack)
                        {
                            var itemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(id);
                            if (itemData?.InfoID != itemInfo.ID) continue;
                            hasItem = true;
                            // A one-unit stack is given whole. A larger stack loses one unit and a
                            // one-unit clone is given instead; for example, a stack of 3 leaves 2
                            // behind.
                            if (itemData.Amount == 1)
                            {
                                giftItemList.Add(itemData);
                            }
                            else
                            {
                                var cloneData = SingletonMonoBehaviour<ItemModel>.Instance.CloneItemData(itemData, false);
                                itemData.Amount -= 1;
                                cloneData.Amount = 1;
                                giftItemList.Add(cloneData);
                            }
                        }
                    }

                    // Without a backpack copy, a fresh item is generated into giftItemList. Books
                    // are generated with the extra arguments 1 and 2.
                    if (!hasItem)
                    {
                        if (itemInfo.Type != (int)ItemType.Book)
                        {
                            SingletonMonoBehaviour<ItemModel>.Instance.GenerateItemDataFromInfo(itemInfo.ID,
                                giftItemList);
                        }
                        else
                        {
                            SingletonMonoBehaviour<ItemModel>.Instance.GenerateItemDataFromInfo(itemInfo.ID,
                                giftItemList, 1, 2);
                        }
                    }

                    // The first entry is handed over as the gift, and its full name is used in
                    // every record below.
                    var giftItem = giftItemList[0];
                    var itemName = giftItem.GetFullName();

                    // When the recipient is the party leader, the localized line uses the
                    // second-person pronoun in place of a character name.
                    var isLeader = targetChr.ID == SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID;
                    var targetName = isLeader ? "你" : targetChr.GetName();
                    // The same text ID goes to the travel record or the school record, depending
                    // on the recipient's dispatch.
                    if (workData.Dispatch == DispatchType.Travel)
                    {
                        SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.Travel,
                            Singleton<LocalizationManager>.Instance.FormatTextID("1169", chr.GetName(), targetName,
                                itemName));
                    }
                    else
                    {
                        SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.School,
                            Singleton<LocalizationManager>.Instance.FormatTextID("1169", chr.GetName(), targetName,
                                itemName));
                    }

                    // beg is declared just below and runs immediately, after the public record
                    // line has been written.
                    beg();

                    void beg()
                    {
                        if (!hasItem)
                        {
                            // Money is charged only for a generated item, at that item's Value
                            // property.
                            entity.CostMoney(itemInfo.GetProperty(ItemProperty.Value));
                        }

                        // The gift's source is the giver's backpack when it came from there, and
                        // null for a generated item. Its destination is the recipient's backpack
                        // while travelling, and the vault otherwise.
                        var inventoryType = workData.Dispatch == DispatchType.Travel
                            ? InventoryType.Backpack
                            : InventoryType.Vault;
                        SingletonMonoBehaviour<ItemModel>.Instance.Inventory.MoveItemToInventory(giftItem,
                            1, hasItem ? chr.Backpack : null, inventoryType);

                        var targetEntity = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityByChrID(targetChr.ID);
                        var entityMapInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(entity.LocationID);
                        var entityRegionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(entity.LocationID, entity.RegionID);
                        var socialData = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(chr.ID);
                        // The recipient's social data is reached through the map entity's
                        // TargetID.
                        var targetData = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(targetEntity.TargetID);
                        // The leader's impression of the giver stays unchanged; any other
                        // recipient's impression rises by 10000.
                        if (!isLeader)
                        {
                            targetData.ChangeImpression(chr.ID, 10000);
                        }

                        socialData.AddRecord(ConstText.EntityGift, entityMapInfo.GetName(),
                            entityRegionInfo.GetName(), targetEntity.GetName(), itemName);

                        // The giver's record uses the giver's location. For a recipient that is
                        // not travelling, the location is switched to the recipient's own before
                        // its record is written; a travelling recipient shares the giver's
                        // location.
                        if (workData.Dispatch != DispatchType.Travel)
                        {
                            entityMapInfo =
                                SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(targetEntity.LocationID);
                            entityRegionInfo = SingletonMonoBehaviour<MapModel>.Instance
                                .GetRegionInfo(targetEntity.LocationID, targetEntity.RegionID);
                        }

                        targetData.AddRecord(ConstText.EntityGainGift, entityMapInfo.GetName(),
                            entityRegionInfo.GetName(), chr.GetName(), itemName);

                        //冷却时间,说明这个角色下次赠送时间
                        socialData.SetTime(SocialTimeEnum.NextInteraction
                            , SingletonMonoBehaviour<TimeModel>.Instance.TotalMinutes +
                              SingletonMonoBehaviour<MapEntityAIModel>.Instance.mGameData.InteractionCDTime);
                        // Two cooldowns start from the current total minutes: the interaction
                        // cooldown for the fixed InteractionCDTime, and the gift cooldown for a
                        // value taken from GiftPlayerTime.
                        socialData.SetTime(SocialTimeEnum.NextGiftPlayer,
                            SingletonMonoBehaviour<TimeModel>.Instance.TotalMinutes +
                            SingletonMonoBehaviour<MapEntityAIModel>.Instance.mGameData.GiftPlayerTime.GetValue());
                    }

                    return TaskStatus.Success;
                }
            }
        }

        return TaskStatus.Failure;
    }

    /// <summary>
    /// Returns the ID of a character to gift, or -1 when none qualifies. The checks run cheapest
    /// first, so the relation scan happens only after the flag, money and cooldown checks pass.
    /// </summary>
    private int GetGiftGivingChrID()
    {
        var entity = mAIData.Value.AIEntity;
        var chr = mAIData.Value.AIChr;
        // The HaveRevenger and HaveGift flags are checked on the manager, not on this entity, and
        // either one blocks gifting.
        if (Singleton<MapEntityAIManager>.Instance.HaveFlag(AIFlag.HaveRevenger) ||
            Singleton<MapEntityAIManager>.Instance.HaveFlag(AIFlag.HaveGift))
        {
            return -1;
        }

        var money = entity.GetMoney();
        //如果费用不足500
        if (money < 500) return -1;
        // playerInOtherArea ends up equal to CanChasePlayer(), and it gates only travelling
        // recipients below.
        var playerInOtherArea = true;
        if (!MapEntityAIManager.CanChasePlayer())
        {
            playerInOtherArea = false;
        }

        var socialData = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(chr.ID);
        // Until the time stored for NextGiftPlayer is reached, the character gives nothing.
        if (SingletonMonoBehaviour<TimeModel>.Instance.TotalMinutes < socialData.GetTime(SocialTimeEnum.NextGiftPlayer))
            return -1;

        using (ListPool<int>.Block(out var targetList))
        {
            foreach (var (targetID, relation) in socialData.RelationMap)
            {
                // Relations without work data are skipped. A travelling recipient needs
                // playerInOtherArea, and any other recipient must be working in the school.
                var targetData = SingletonMonoBehaviour<SchoolModel>.Instance.GetWorkData(targetID);
                if (targetData == null)
                    continue;
                if (targetData.Dispatch == DispatchType.Travel)
                {
                    if (!playerInOtherArea)
                        continue;
                }
                else if (!targetData.WorkingInSchool())
                {
                    continue;
                }

                //不和仇人社交
                if (relation.Hatred > 0)
                {
                    continue;
                }

                var actualImpression =
                    relation.GetActualImpression();
                // Only an actual impression of 50000 or more qualifies, so 49999 is rejected. One
                // qualifier is then picked at random.
                if (actualImpression >= 50000)
                {
                    targetList.Add(targetID);
                }
            }

            if (targetList.Count > 0)
                return targetList.GetRandomValue();
        }

        return -1;
    }
}

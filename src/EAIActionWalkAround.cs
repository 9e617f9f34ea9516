/*
 * A Behavior Designer action that, on about half of its ticks, makes a random move with the
 * entity. It then lets the entity pick up one item dropped by a character in the region it lands
 * in, logging the pickup. It returns Success whether or not anything happened.
 */
using UnityEngine;

public class EAIActionWalkAround : BehaviorDesigner.Runtime.Tasks.Action
{
    public SharedAIData mAIData;

    //-----------------------------------------------------------
    public override BehaviorDesigner.Runtime.Tasks.TaskStatus OnUpdate()
    {
        var entity = mAIData.Value.AIEntity;
        var chr = mAIData.Value.AIChr;
        // Random.value lies in [0,1], so this branch runs on roughly half the ticks; on the rest
        // the tick does nothing.
        if(Random.value <= 0.5f)
        {
            entity.RandomMove(true);
            var regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(entity.LocationID, entity.RegionID);
            if(regionInfo != null)
            {
                // Only item entities in Normal state that carry the DropFromCharacter temp value
                // are taken, and the break stops after the first one found from the end of the
                // list.
                for(int i = regionInfo.EntityIDList.Count - 1; i >= 0; i--)
                {
                    var entityID = regionInfo.EntityIDList[i];
                    var itemEntityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(entityID);
                    var itemEntity = itemEntityData as ItemEntity;
                    int temp;
                    if (itemEntity != null && itemEntity.State == EntityState.Normal && itemEntity.TryGetTempValue(EntityTempValue.DropFromCharacter, out temp))
                    {
                        // The item's full name is read before PickedUpByNPC is called and is used
                        // in the social record below.
                        var itemName = itemEntity.GetFullName();
                        itemEntity.PickedUpByNPC(entity);
                        if(SingletonMonoBehaviour<MapModel>.Instance.IsPlayerPosition(entity.LocationID, entity.RegionID)){
                            var pickItemDesc = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.NPCPickItemDesc[0], chr.GetName());
                            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, pickItemDesc);
                        }
                        var mapInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(entity.LocationID);
                        // The social record is written whether or not the player is present.
                        SingletonMonoBehaviour<SocialContactModel>.Instance.AddRecord(chr.ID, ConstText.EntityPickItem, mapInfo.GetName(), regionInfo.GetName(), itemName);
                        break;
                    }
                }
            }
        }
        return BehaviorDesigner.Runtime.Tasks.TaskStatus.Success;
    }
}

/*
 * Buys wine for the AI character through the entity AI model and moves one unit into the
 * character's backpack when a purchase is returned. The task reports Success even when nothing was
 * bought.
 */
using BehaviorDesigner.Runtime.Tasks;

/// <summary>
/// 购买酒
/// </summary>
public class EAIActionBuyWine : Action
{
    public SharedAIData mAIData;

    public override TaskStatus OnUpdate()
    {
        CharacterEntity entity = mAIData.Value.AIEntity;
        ItemData wine = SingletonMonoBehaviour<MapEntityAIModel>.Instance.BuyWine(entity);
        //如果购买酒成功，则放入背包
        if (wine != null)
        {
            var backpackID = entity.GetBackpackList();
            SingletonMonoBehaviour<ItemModel>.Instance.MoveItem(wine, 1, null, backpackID, false);
        }
        return TaskStatus.Success;
    }
}

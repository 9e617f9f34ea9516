/*
 * Counts updates so that martial arts and items are auto-equipped on every second update. It then
 * fails while the entity follows the player or is the player's mate, so it passes only for
 * entities that are free.
 */
using BehaviorDesigner.Runtime.Tasks;

/// <summary>
/// 判断是否未处于跟随或道侣状态，并定期自动装备
/// </summary>
public class EAIConditionCheckFollow : Conditional
{
    public SharedAIData mAIData;

    private int CheckInterval;

    public override void OnAwake()
    {
        CheckInterval = 0;
    }

    public override TaskStatus OnUpdate()
    {
        CharacterEntity entity = mAIData.Value.AIEntity;
        CheckInterval++;
        if (CheckInterval >= 2)
        {
            CheckInterval = 0;
            entity.AutoEquipMartials();
            entity.AutoEquipItem();
        }
        if (SingletonMonoBehaviour<MapEntityModel>.Instance.IsFollower(entity.ID) || SingletonMonoBehaviour<MapEntityModel>.Instance.mUserData.MateID == entity.ID)
        {
            return TaskStatus.Failure;
        }
        return TaskStatus.Success;
    }
}

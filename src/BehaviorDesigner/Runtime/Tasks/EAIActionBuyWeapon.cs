
/*
 * An action that buys a weapon for an AI character whose weapon slot is empty, limited to weapon
 * types the character matches, and then sets its interaction cooldown. It reports Success whether
 * or not anything is bought.
 */
namespace BehaviorDesigner.Runtime.Tasks
{
    [TaskDescription("买兵器")]
    public class EAIActionBuyWeapon : Action
    {
        public SharedAIData mAIData;

        public override TaskStatus OnUpdate()
        {
            var entity = mAIData.Value.AIEntity;
            var self = mAIData.Value.AIChr;
            if (!self.EquipMap.ContainsKey((int)EquipmentPosition.Weapon))
            {
                using (ListPool<int>.Block(out var weaponTypeIDList))
                {
                    // The matched types go into a pooled list that is used only inside the using
                    // block.
                    self.GetMatchedWeaponTypes(weaponTypeIDList);
                    SingletonMonoBehaviour<MapEntityAIModel>.Instance.BuyWeapon(entity, weaponTypeIDList);
                }

                var socialData = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(self.ID);
                socialData.SetTime(SocialTimeEnum.NextInteraction, SingletonMonoBehaviour<TimeModel>.Instance.TotalMinutes + SingletonMonoBehaviour<MapEntityAIModel>.Instance.mGameData.InteractionCDTime);
            }
            return TaskStatus.Success;
        }
    }
}

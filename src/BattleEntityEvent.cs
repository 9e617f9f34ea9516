/*
 * Animation events call the Hurt methods, which pass a height index to PlayAnim. PlayAnim walks
 * the owning entity's current targets and skips any that are fallen or not in the hurt state. For
 * the others it spawns a parry or hit effect at that height and plays the matching reaction.
 */
using UnityEngine;

public class BattleEntityEvent : MonoBehaviour
{
    private BattleEntity Entity;

    void Start()
    {
        Entity = transform.parent.GetComponent<BattleEntityView>().Entity;
    }

    public void HurtUp()
    {
        PlayAnim(0);
    }

    public void HurtMiddle()
    {
        PlayAnim(1);
    }

    public void HurtDown()
    {
        PlayAnim(2);
    }

    void PlayAnim(int type)
    {
        // Events that fire while Entity is still null do nothing.
        if(Entity == null) return;
        foreach (var target in Entity.CurrentAction.Targets)
        {
            var targetView = BattleManager.Instance.GetEntityViewByID(target.ID);
            //倒地状态不再进行受击处理
            if (targetView.IsCurrentState<BattleEntityStateFall>()) continue;
            if(!targetView.IsCurrentState<BattleEntityStateHurt>()) continue;
            BattleActionResultData resultData = Entity.GetResultData(target.ID);
            // A parried or force-resisted hit shows a parry effect, a dodged hit shows nothing,
            // and any other hit shows a hit effect.
            if (resultData.Result.CheckFlag(BattleActionResult.Parry) || resultData.Result.CheckFlag(BattleActionResult.ForceResist))
            {
                if (!Entity.CurrentAction.AtkMoveInfo.HideHitEffect)
                {
                    Transform parry = BattleManager.Instance.GenerateParryEffect();
                    parry.position = targetView.AnimPlayer.GetHurtPosition(type);
                    Destroy(parry.gameObject, 1f);
                }
                targetView.PlayAtkMartialAnim(AvatarAnimType.Parry);
                continue;
            }
            if (resultData.Result.CheckFlag(BattleActionResult.Dodge)) continue;
            if (!Entity.CurrentAction.AtkMoveInfo.HideHitEffect)
            {
                Transform hit = BattleManager.Instance.GenerateHitEffect();
                hit.position = targetView.AnimPlayer.GetHurtPosition(type);
                Destroy(hit.gameObject, 1f);
            }
            // The reaction type is 6 plus the height, so HurtUp, HurtMiddle and HurtDown map to
            // enum values 6, 7 and 8.
            targetView.PlayAtkMartialAnim((AvatarAnimType)(6 + type));
        }
    }
}

/*
 * State machine behaviour that presents one battle entity. Init binds the entity, prepares the
 * animation player, sets the facing and moves the object to the player or enemy layer before
 * activating it. AddStates registers the entity's battle states and starts in Idle. Animation
 * requests look up a clip by name through EditableAssetsManager. PlayAtkMartialAnim chooses that
 * clip from the entity's current attack martial skill.
 */
using ByTheTale.StateMachine;
using Custom;
using SpriteTrail;
using UnityEngine;

public class BattleEntityView : MachineBehaviour
{
    public EditableAnimPlayer AnimPlayer;//动图模块
    public BattleEntity Entity;//指向对应的实体数据
    public bool ShowHitEffect = false;//显示击中特效
    public bool TakeHitEnded;//当前受击已结束
    public float TakeHitDuration;//受击持续
    public float WindupDuration;//动作前摇时间
    public float RecoveryDuration;//动作后摇时间
    public int KnockbackOffset;//受击顿退距离偏移

    public int CurHurtType;
    public int TriggerParameterID;

    public SpriteTrail.SpriteTrail mSpriteTrail;

    public GameObject EntityCircle;
    public void Init(BattleEntity entity, EntityForward forward)
    {
        AnimPlayer.Init();
        AnimPlayer.IsPlaying = true;
        Entity = entity;
        AnimPlayer.transform.localPosition = Vector3.zero;
        SetForward(forward);
        // Any team other than TEAM_PLAYER is put on the enemy layer.
        if (Entity.GetTeam() == (int)BattleTeam.TEAM_PLAYER)
        {
            Util.SetLayer(gameObject, LayerMask.NameToLayer("BattleEntityPlayer"), true);
        }else
        {
            Util.SetLayer(gameObject, LayerMask.NameToLayer("BattleEntityEnemy"), true);
        }
        gameObject.SetActive(true);
    }

    public void SetForward(EntityForward forward)
    {
        // Facing is done by mirroring: any value other than Right flips the X scale to -1.
        if (forward == EntityForward.Right)
        {
            AnimPlayer.transform.localScale = Vector3.one;
        }
        else
        {
            AnimPlayer.transform.localScale = new Vector3(-1, 1, 1);
        }
    }

    public void PlayAnim(AvatarAnimInfo animInfo)
    {
        if(animInfo == null)
        {
            return;
        }
        EditableAssetsManager.GetAnim(animInfo.ClipName, out var data);
        // Speed is reset to 1 on every play, so a speed set earlier with SetPlaySpeed does not
        // carry over to the next clip.
        AnimPlayer.Speed = 1f;
        AnimPlayer.PlayAnim(data);
    }

    public float GetCurAnimLength()
    {
        // Returns 0 while no clip data is loaded.
        if (AnimPlayer.CurData == null) return 0;
        return AnimPlayer.CurData.Length;
    }

    public void SetPlaySpeed(float speed)
    {
        AnimPlayer.Speed = speed;
    }

    public override void AddStates()
    {
        AddState<BattleEntityStateIdle>();
        AddState<BattleEntityStateCommandMove>();
        AddState<BattleEntityStateMove>();
        AddState<BattleEntityStateCommandAction>();
        AddState<BattleEntityStatePreAct>();
        AddState<BattleEntityStateAction>();
        AddState<BattleEntityStatePostAct>();
        AddState<BattleEntityStateLeave>();
        AddState<BattleEntityStateHurt>();
        AddState<BattleEntityStateDodge>();
        AddState<BattleEntityStateParry>();
        AddState<BattleEntityStateFall>();
        AddState<BattleEntityStatePreCounter>();
        AddState<BattleEntityStateTurnEnd>();
        AddState<BattleEntityStateTurnStart>();
        AddState<BattleEntityStateWaitProjectDone>();
        AddState<BattleEntityStateBeCounterAttack>();
        SetInitialState<BattleEntityStateIdle>();
    }

    /// <summary>
    /// The character supplies the attack martial type and ID, the model supplies the skill info by
    /// ID, and animType picks one of that skill's animations; PlayAnim ignores a null result.
    /// </summary>
    public void PlayAtkMartialAnim(AvatarAnimType animType)
    {
        var (type, id) = Entity.Chr.GetAtkMartialTypeAndId();
        var skillInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(id);
        AvatarAnimInfo animInfo = skillInfo.GetAnimInfo(type, animType);
        PlayAnim(animInfo);
    }
}

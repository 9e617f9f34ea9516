/*
 * MonoBehaviour that plays an AnimData clip by writing its curves onto a sprite renderer and six
 * slot transforms. Init stores the renderer's starting sprite as the fallback and must run first.
 * PlayAnim sets the clip, builds its event lookup and samples time 0, while Update advances
 * SampleTime by deltaTime times Speed only when IsPlaying is set. On frames keyed with a hurt
 * event, Sample spawns hit or parry effects and reaction animations on the targets of the owning
 * entity's current action.
 */
using DG.Tweening;
using UnityEngine;

public class EditableAnimPlayer : MonoBehaviour
{
    public AnimData CurData { get; private set; }
    public float Speed = 1;
    public float SampleTime = 0;
    public SpriteRenderer Sprite;
    public Transform SpriteTrans;
    public Transform UpHurtSlotTrans;
    public Transform MiddleHurtSlotTrans;
    public Transform DownHurtSlotTrans;
    public Transform HitEffectSlotTrans;
    public Transform EnvEffectSlotTrans;
    public BattleEntityView EntityView;
    public bool IsPlaying;
    public System.Action OnFinish; // 播放完成后的回调函数
    /// <summary>
    /// Holds the last frame index checked for events; -1 makes frame 0 count as new after Init,
    /// PlayAnim or a loop restart.
    /// </summary>
    public int EventFrameIndex;

    private Sprite DefaultSprite;

    public void Init()
    {
        DefaultSprite = Sprite.sprite;
        Speed = 1;
        EventFrameIndex = -1;
    }
    public void PlayAnim(AnimData Data)
    {
        CurData = Data;

        // EventDict is rebuilt here because Sample reads it on every call.
        Data?.EventCurve?.LoadEvents();

        if (Data != null)
        {
            Speed = Data.Speed;
        }
        else
        {
            Speed = 1;
        }
        SampleTime = 0;
        EventFrameIndex = -1;

        // Sampling at once shows the first pose and fires any event on frame 0 before the next
        // Update.
        Sample(SampleTime);
    }

    /// <summary>
    /// Types 0, 1 and 2 pick the up, middle and down hurt slots; any other value falls back to the
    /// up slot.
    /// </summary>
    public Vector3 GetHurtPosition(int hurtType)
    {
        switch (hurtType)
        {
            case 0:
                return UpHurtSlotTrans.position;
            case 1:
                return MiddleHurtSlotTrans.position;
            case 2:
                return DownHurtSlotTrans.position;
        }
        return UpHurtSlotTrans.position;
    }

    private void Update()
    {
        if (!IsPlaying)
        {
            return;
        }

        if (CurData == null)
        {
            return;
        }

        // Once a non-looping clip runs past Length, this return stops further advancing, so its
        // final pose stays.
        if (SampleTime > CurData.Length)
        {
            return;
        }

        SampleTime += Time.deltaTime * Speed;
        Sample(SampleTime);

        // OnFinish runs before the loop reset, so the CirCle check reads whatever CurData is after
        // the callback.
        if (SampleTime >= CurData.Length)
        {
            OnFinish?.Invoke();
            // 如果动画循环播放，则重置采样时间，否则保持在最后一帧
            if (CurData.CirCle)
            {
                SampleTime = 0;
                EventFrameIndex = -1;
            }
        }
    }

    public void Sample(float time)
    {
        // With no clip, every transform goes back to rest and the renderer goes back to white and
        // the stored default sprite.
        if (CurData == null)
        {
            ResetTrans(SpriteTrans);
            ResetTrans(UpHurtSlotTrans);
            ResetTrans(MiddleHurtSlotTrans);
            ResetTrans(DownHurtSlotTrans);
            ResetTrans(HitEffectSlotTrans);
            ResetTrans(EnvEffectSlotTrans);

            // Reset sprite state
            Sprite.color = Color.white;
            Sprite.sprite = DefaultSprite;

            return;
        }

        SampleTrans(time, SpriteTrans, CurData.SpriteTrans);
        SampleTrans(time, UpHurtSlotTrans, CurData.UpHurtSlotTrans);
        SampleTrans(time, MiddleHurtSlotTrans, CurData.MiddleHurtSlotTrans);
        SampleTrans(time, DownHurtSlotTrans, CurData.DownHurtSlotTrans);
        SampleTrans(time, HitEffectSlotTrans, CurData.HitEffectSlotTrans);
        SampleTrans(time, EnvEffectSlotTrans, CurData.EnvEffectSlotTrans);

        CurData.ColorCurve.Sample(time, out Color color, Color.white);
        Sprite.color = color;

        CurData.SpriteCurve.Sample(time, out SpriteFrameData sprite, null);
        // Time is turned into a 60 fps frame index, so 0.05 s gives frame 3. Only the index
        // reached by this sample is looked up: with 50 ms steps at speed 1 the indices go 0, 3, 6,
        // and keys between them are not matched. The EventFrameIndex check keeps a repeated sample
        // of the same frame from firing twice.
        var curFrameIndex = Mathf.RoundToInt(time / EditableAnimConsts.FrameLength);
        if (EventFrameIndex != curFrameIndex)
        {
            EventFrameIndex = curFrameIndex;
            if (CurData.EventCurve.EventDict.TryGetValue(curFrameIndex, out var eventName))
            {
                // Event names other than the three hurt names are ignored. The int literals select
                // the private hit-reaction overload, not clip playback.
                switch (eventName)
                {
                    case "HurtUp":
                        PlayAnim(0);
                        break;
                    case "HurtMiddle":
                        PlayAnim(1);
                        break;
                    case "HurtDown":
                        PlayAnim(2);
                        break;
                }
            }
        }

        // The sprite asset is resolved by name on first use and cached on the frame's data object,
        // which FrameCurve.CopyTo shares between curve copies.
        if(!string.IsNullOrEmpty(sprite?.FullName) && sprite.Sprite == null)
        {
            sprite.Sprite = EditableAssetsManager.GetSprite(sprite.FullName);
        }  

        // Any missing link in the chain falls back to the default sprite captured by Init.
        if (sprite != null && sprite.Sprite != null && sprite.Sprite.Sprite != null)
            Sprite.sprite = sprite.Sprite.Sprite;
        else
            Sprite.sprite = DefaultSprite;
    }

    private void SampleTrans(float time, Transform trans, TransformCurve curve)
    {
        curve.Sample(time, out var pos, out var rot, out var sca);
        trans.localPosition = pos;
        trans.localRotation = rot;
        trans.localScale = sca;
    }

    private void ResetTrans(Transform trans)
    {
        trans.localPosition = Vector3.zero;
        trans.localRotation = Quaternion.identity;
        trans.localScale = Vector3.one;
    }

    /// <summary>
    /// Reacts to a hurt event for every target of the entity's current action, using type to place
    /// the effect at that target's up, middle or down slot.
    /// </summary>
    private void PlayAnim(int type)
    {
        if (EntityView.Entity == null)
        {
            return;
        }
        foreach (var target in EntityView.Entity.CurrentAction.Targets)
        {
            var targetEntityView = BattleManager.Instance.GetEntityViewByID(target.ID);
            if (targetEntityView.IsCurrentState<BattleEntityStateFall>())
            {
                // 已经死亡的角色忽略一切后续动作
                // 否则将会打断坠落动作状态机
                continue;
            }
            var hasFlag = EntityView.Entity.GetResultData(target.ID);
            // Parry or forced resistance shows the parry effect and the Parry animation, while a
            // dodge gets neither an effect nor an animation.
            if (hasFlag.Result.CheckFlag(BattleActionResult.Parry) || hasFlag.Result.CheckFlag(BattleActionResult.ForceResist))
            {
                if (!EntityView.Entity.CurrentAction.AtkMoveInfo.HideHitEffect)
                {
                    var hitEffect = BattleManager.Instance.GenerateParryEffect();
                    hitEffect.position = targetEntityView.AnimPlayer.GetHurtPosition(type);
                    // The spawned effect object is destroyed after one second.
                    Destroy(hitEffect.gameObject, 1);
                }
                targetEntityView.PlayAtkMartialAnim(AvatarAnimType.Parry);
            }
            else if (!hasFlag.Result.CheckFlag(BattleActionResult.Dodge))
            {
                if(!EntityView.Entity.CurrentAction.AtkMoveInfo.HideHitEffect)
                {
                    var hitEffect = BattleManager.Instance.GenerateHitEffect();
                    hitEffect.position = targetEntityView.AnimPlayer.GetHurtPosition(type);
                    Destroy(hitEffect.gameObject, 1);
                }
                // The hurt animation is Hurt_Up offset by type, so type 2 uses the enum value two
                // past Hurt_Up.
                targetEntityView.PlayAtkMartialAnim((AvatarAnimType)((int)AvatarAnimType.Hurt_Up + (int)type));
            }
        }
    }
}

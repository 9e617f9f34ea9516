/*
 * Moves a projectile in a straight line at constant speed. It travels from the source entity's
 * HitEffectSlot to the target's hurt position, rotated in the 2D plane to face its flight. Init
 * must run before Update, since it sets both endpoints and the travel time. Update then advances
 * along the line, and once the time is used up it sets mDone and recycles the optional effect
 * player.
 */
using UnityEngine;

public class ProjectileView : MonoBehaviour
{
    public BattleEntity mEntity;
    private BattleEntityView mEntityView;
    private BattleEntityView mTargetEntityView;
    private Vector3 TargetPosition;
    private Vector3 SrcPosition;
    private EditableFXPlayer FXPlayer;
    private float Duration;
    private float TotalTime;

    public bool mDone = false;

    public void Init(BattleEntity entity, int targetEntityID, float speed, EditableFXPlayer fXPlayer = null)
    {
        mEntity = entity;
        mEntityView = BattleManager.Instance.GetEntityViewByID(entity.ID);
        SrcPosition = mEntityView.transform.Find("avatar/HitEffectSlot").position;
        transform.localPosition = SrcPosition;

        mTargetEntityView = BattleManager.Instance.GetEntityViewByID(targetEntityID);
        Vector3 hurtPosition = mTargetEntityView.AnimPlayer.GetHurtPosition(1);
        TargetPosition = hurtPosition;

        Vector2 flyDirection = TargetPosition - SrcPosition;
        // SignedAngle from the x axis to the flight vector gives the z rotation. For example, a
        // flight straight up gives 90 degrees and straight down gives -90.
        transform.localEulerAngles = new Vector3(0f, 0f, Vector2.SignedAngle(Vector2.right, flyDirection));

        FXPlayer = fXPlayer;
        Duration = 0f;
        // Speeds below 1 fall back to 40 units per second. For example, a distance of 10 at speed
        // 40 gives a TotalTime of 0.25 seconds.
        if(speed < 1f)
        {
            speed = 40f;
        }
        TotalTime = Vector3.Distance(TargetPosition, SrcPosition) / speed;
    }

    private void Update()
    {
        Duration += Time.deltaTime;
        float progress = Duration / TotalTime;
        // Progress passes 1 on the last frame, and Vector3.Lerp clamps it, so the projectile stops
        // exactly on the target position.
        transform.localPosition = Vector3.Lerp(SrcPosition, TargetPosition, progress);
        if(Duration >= TotalTime)
        {
            mDone = true;
            if(FXPlayer != null)
            {
                EditableAssetsManager.FXPool.Recycle(FXPlayer);
            }
        }
    }
}

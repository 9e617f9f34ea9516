/*
 * Idle state: on entry it clears the current action and plays the idle animation, and each frame
 * it checks whether the entity should fall. A summoned entity is set up on its first idle entry
 * only. It joins its ZhenFa's entity list, with the update mark set, refreshes its auras and fires
 * its battle-start event through a pooled context.
 */
using ByTheTale.StateMachine;

public class BattleEntityStateIdle : State
{
    private BattleEntityView mEntityView;
    private BattleEntity mEntity;

    public override void Enter()
    {
        base.Enter();
        mEntityView = GetMachine<BattleEntityView>();
        mEntity = mEntityView.Entity;
        mEntity.SetCurrentAction(false);
        mEntityView.PlayAtkMartialAnim(AvatarAnimType.Idle);

        if (mEntity.IsSummoned && !mEntity.SummonInited)
        {
            // The flag is set before the setup steps, so a summon never repeats this block on
            // later idle entries.
            mEntity.SummonInited = true;

            if (BattleManager.Instance.TryGetZhenFaID(mEntity, out var zhenfaID))
            {
                ZhenFaData zhenFa = BattleManager.Instance.GetZhenFaData(mEntity.Team, zhenfaID);
                zhenFa.EntityIDList.Add(mEntity.ID);
                zhenFa.UpdateMark = true;
            }

            mEntity.UpdateAuras();
            
            Context context = ContextModel.Instance.GetContext();
            mEntity.TriggerBattleStartEvent(context);
            ContextModel.Instance.Recycle(context);
        }
    }

    public override void Execute()
    {
        base.Execute();

        mEntity.TryToFallDown();
    }
}

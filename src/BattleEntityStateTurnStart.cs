/*
 * Opens an entity's turn. Enter saves the facing, lifts the view to z -0.1, shows the turn circle
 * and points the camera at it unless follow is disabled. It then resets per-turn flags and fires
 * turn-start triggers and effects through a pooled Context, ending with a poison update. After a
 * 0.4 s pause, Execute decides how the turn is commanded: forced rest, a skipped turn under Stop,
 * the automatic commander, or the player's move or action input. Exit releases the camera target.
 */
using ByTheTale.StateMachine;
using Custom;
using DG.Tweening;
using UnityEngine;

public class BattleEntityStateTurnStart : State
{
    private BattleEntity mActor;
    private BattleEntityView mActorView;
    private float WaitTime;


    public override void Enter()
    {
        base.Enter();
        WaitTime = 0f;
        mActorView = GetMachine<BattleEntityView>();

        mActor = mActorView.Entity;

        // Snapshot of the facing held before this turn's movement.
        mActor.ForwardBeforeMoved = mActor.Forward;

        mActorView.transform.localPosition = new Vector3(mActorView.transform.localPosition.x, mActorView.transform.localPosition.y, -0.1f);

        mActor.ShowCircle(true);
        if (!GlobalUserSettingManager.Setting.DisableCameraFollow)
        {
            BattleManager.Instance.SetCameraTarget(mActorView.transform);
        }

        mActor.UpdateAuras();

        // The turn counter increments, then the per-turn flags are cleared; Moved is the flag the
        // Rest action in BattleEntityStatePreAct checks to halve its restore.
        mActor.CurrentTurn += 1;
        mActor.Moved = false;
        mActor.Attacked = false;
        mActor.ConfirmMoved = false;
        mActor.NormalChaseCount = 0;

        mActor.ResetEffectCooldownOnTurnStart();

        // Same pooled-context pattern as at turn end: shared args are overwritten per martial type
        // and slot, and the context is recycled before the modifier and effect updates run.
        Context context = ContextModel.Instance.GetContext();
        context.SetObjectArg(ContextArgType.TriggerBattleEntity, mActor);
        TriggerModel.Instance.TriggerEvent(CustomFunctionType.GenericEntityTurnStart, context);

        using (ListPool<int>.Block(out var typeTempList))
        {
            mActor.Chr.GetEquipedMartialTypeList(typeTempList);
            foreach (var type in typeTempList)
            {
                context.SetIntArg(ContextArgType.TriggerMartialType, type);
                if (mActor.Chr.TryGetEquipedMartial(type, out var martialData))
                {
                    context.SetObjectArg(ContextArgType.TriggerMartial, martialData);
                    //武功回合开始
                    TriggerModel.Instance.TriggerEvent(CustomFunctionType.MartialTurnStart, context);
                }
                if (mActor.Chr.TryGetEquipedSecondMartial(type, out martialData))
                {
                    context.SetObjectArg(ContextArgType.TriggerMartial, martialData);
                    //武功回合开始
                    TriggerModel.Instance.TriggerEvent(CustomFunctionType.SecondMartialTurnStart, context);
                }
            }
        }

        ContextModel.Instance.Recycle(context);

        // Modifier properties are refreshed in TurnStart mode before over-time effects run;
        // TakeEffectOverTime gets false here and true at turn end.
        mActor.Chr.UpdateModifierProperties(ModifierRefreshType.TurnStart);
        mActor.Chr.TakeEffectOverTime(false);

        mActor.TriggerModifierEffect(CustomFunctionType.ModifierTurnStart);
        mActor.TriggerItemEffect(CustomFunctionType.ItemTurnBegin);
        mActor.TriggerTerrainEffectEvent(TerrainEffectEvent.TurnStart);

        mActor.Chr.UpdatePoisonEffect(1);

        BattleManager.Instance.ShowBattleRecord();
    }

    public override void Execute()
    {
        WaitTime += Time.deltaTime;
        // base.Execute runs only after the 0.4 s pause, not on every frame.
        if(WaitTime >= 0.4f)
        {
            base.Execute();

            mActor.SpeedValue = 0;

            if (!mActor.TryToFallDown())
            {

                // Forced rest uses up one count per turn. With ForcedRestCount 2 the entity rests
                // automatically this turn and next, then acts normally on the third.
                if (mActor.ForcedRestCount > 0)
                {
                    mActor.ForcedRestCount--;
                    BattleManager.Instance.AutoRest(mActor);
                    machine.ChangeState<BattleEntityStateCommandMove>();
                }
                else if (mActor.Chr.IsStateEffective(ModifierState.Stop))
                {
                    // Stop skips the turn: the entity ends its turn and the battle manager moves
                    // to its attack state in the same frame.
                    EventDispatcher.Broadcast("Battle.ShowNormalFloatingText", mActor.ID, "<color=#ff0000>跳过回合</color>");
                    machine.ChangeState<BattleEntityStateTurnEnd>();
                    BattleManager.Instance.ChangeState<BattleStateAttack>();
                }
                else
                {
                    BattleManager.Instance.mAlreadyAutoBattle = false;
                    mActor.CurrentAction.ActionPoint = mActor.GridPos;
                    mActor.CurrentAction.CastPoint = mActor.GridPos;

                    // Team 1, auto battle or Taunt hand the turn to AutoBattleCommand; any other
                    // entity outside auto battle and free of Taunt gets player input.
                    if ((mActor.Team == 1 || BattleManager.Instance.IsAutoBattle()) || mActor.Chr.IsStateEffective(ModifierState.Taunt))
                    {
                        BattleManager.Instance.AutoBattleCommand(mActor, true);
                        machine.ChangeState<BattleEntityStateCommandMove>();
                    }
                    else
                    {
                        // A player entity that cannot move skips the move scope and goes straight
                        // to choosing an action.
                        if (mActor.Chr.IsStateEffective(ModifierState.CannotMove))
                        {
                            BattleManager.Instance.ChangeState<BattleStateCommandAction>();
                            machine.ChangeState<BattleEntityStateCommandAction>();
                        }
                        else
                        {
                            BattleManager.Instance.ShowMoveScope(mActor.ID);
                            machine.ChangeState<BattleEntityStateCommandMove>();
                        }
                    }
                }
            }
            else
            {
                // An entity that falls down at turn start loses the turn, and the battle advances
                // to its attack state.
                BattleManager.Instance.ChangeState<BattleStateAttack>();
            }

            // Runs on the frame the decision is made, resetting the view to its idle animation
            // whichever branch was taken.
            mActorView.PlayAtkMartialAnim(AvatarAnimType.Idle);
        }
    }

    public override void Exit()
    {
        base.Exit();
        BattleManager.Instance.SetCameraTarget(null);
    }

    public override bool CanEnter => !SingletonMonoBehaviour<UIManager>.Instance.IsUniquePanelOpened(PanelEnum.QuestMessage);
    public override bool CanExit => !SingletonMonoBehaviour<UIManager>.Instance.IsUniquePanelOpened(PanelEnum.QuestMessage);
}

/*
 * Battle state that runs the battle-start events one frame after entry and then moves to
 * BattleStateIdle. It fires the manager's start event, then each entity's start event with a
 * shared pooled context, and resets that context. It raises the global BattleStartEvent through
 * TriggerModel with the same context and returns the context to the pool before applying the
 * ZhenFa setup.
 */
using UnityEngine;
using ByTheTale.StateMachine;


public class BattleStateInit : State
{
    private int curFrameCount;
    public override void Enter()
    {
        base.Enter();

        curFrameCount = Time.frameCount;
    }

    public override void Execute()
    {
        base.Execute();

        // 为了展示战斗实体更新, 延迟一帧执行核心业务逻辑
        if(Time.frameCount > curFrameCount) 
        {
            using(ListPool<BattleEntity>.Block(out var entities))
            {
                BattleManager.Instance.GetAllEntities(entities);
                var context = SingletonMonoBehaviour<ContextModel>.Instance.GetContext(); 

                BattleManager.Instance.TriggerBattleStartEvent();
                foreach(var e in entities)
                {
                    e.TriggerBattleStartEvent(context);
                }
                context.Reset();

                //触发战斗开始事件
                SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(CustomFunctionType.BattleStartEvent, context);

                SingletonMonoBehaviour<ContextModel>.Instance.Recycle(context);
            }

            BattleManager.Instance.ApplyZhenFa();
            machine.ChangeState<BattleStateIdle>();
        }
    }

}

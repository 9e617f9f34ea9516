/*
 * Battle state that decides who acts next. On entry it handles broken equipment and, under a time
 * limit, ends the battle as a loss once any living entity reaches turn 100; it then checks whether
 * the battle is over. Each frame Execute either takes a queued entity from NextActEntityIDs, or
 * fills every living entity's speed gauge and SP by its attack speed and picks one entity whose
 * gauge is full. It then hands control to BattleStateCommandMove while that entity's view enters
 * its turn-start state.
 */
using UnityEngine;
using System.Collections.Generic;
using ByTheTale.StateMachine;

public class BattleStateIdle : State
{
    /// <summary>
    /// Both guards keep the machine from entering or leaving this state while the quest message
    /// panel is open.
    /// </summary>
    public override bool CanEnter => !SingletonMonoBehaviour<UIManager>.Instance.IsUniquePanelOpened(PanelEnum.QuestMessage);
    public override bool CanExit => !SingletonMonoBehaviour<UIManager>.Instance.IsUniquePanelOpened(PanelEnum.QuestMessage);

    private BattleEntityView actorView;
    /// <summary>
    /// Both lists are rebuilt every Execute: PriorEntityList holds a queued entity or those already
    /// at a full gauge when the frame began, and CommonEntityList holds those that reached a full
    /// gauge during this frame.
    /// </summary>
    private List<BattleEntity> PriorEntityList;//优先行动
    private List<BattleEntity> CommonEntityList;

    public override void Initialize()
    {
        base.Initialize();

        PriorEntityList = new List<BattleEntity>();
        CommonEntityList = new List<BattleEntity>();
    }

    public override void Enter()
    {
        base.Enter();

        BattleManager.Instance.ProcessBrokenEquipment();

        //判断战斗是否超时
        if (!BattleManager.Instance.IgnoreTimeLimit && !BattleManager.Instance.IsTimeout)
        {
            using (ListPool<BattleEntity>.Block(out var aliveEntities))
            {
                var isOutOfTime = false;

                BattleManager.Instance.GetAliveEntityList(0, aliveEntities);
                foreach (var entity in aliveEntities)
                {
                    if (entity.CurrentTurn >= 100)
                    {
                        isOutOfTime = true;
                        break;
                    }
                }
                if (isOutOfTime)
                {
                    BattleManager.Instance.IsTimeout = true;
                    BattleManager.Instance.ForceBattleOver(BattleResult.PlayerLose);

                    SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, new PromptData()
                    {
                        Buttons = PromptButton.Yes,
                        Content = Singleton<LocalizationManager>.Instance.GetText("1514"),
                        YesText = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm)
                    });
                }
            }
        }

        BattleManager.Instance.CheckOver();
        if (!BattleManager.Instance.IsOver)
        {
            BattleManager.Instance.UpdateZhenFa();
        }
    }

    public override void Execute()
    {
        base.Execute();

        if (BattleManager.Instance.IsOver || SingletonMonoBehaviour<UIManager>.Instance.IsUniquePanelOpened(PanelEnum.QuestMessage))
        {
            return;
        }
        PriorEntityList.Clear();
        CommonEntityList.Clear();
        var entities = BattleManager.Instance.GetEntityMap();

        // Only the first queued id whose entity still exists and is alive is used; the whole queue
        // is then cleared, so any other queued ids are dropped.
        if (BattleManager.Instance.NextActEntityIDs.Count > 0)
        {
            foreach (var entityID in BattleManager.Instance.NextActEntityIDs)
            {
                var entity = BattleManager.Instance.GetEntityByID(entityID);
                if (entity == null || !entity.IsAlive)
                {
                    //得预判是否死亡或超时被移除了,否则跳过
                    continue;
                }
                PriorEntityList.Add(entity);
                break;
            }
            BattleManager.Instance.NextActEntityIDs.Clear();
        }
        // Gauges and SP advance only on frames where no queued entity was taken.
        if (PriorEntityList.Count == 0)
        {
            foreach (var kvp in entities)
            {
                var entity = kvp.Value;
                if (!entity.IsAlive)
                {
                    continue;
                }
                var atkSpeed = entity.Chr.GetCurrentValue(CharacterPropertyType.AtkSpeed);
                // Gauge gain per second is 100 + atkSpeed / 50. With atkSpeed 500 that is 110,
                // about 1.83 per frame at 60 fps, so an empty gauge fills in about 0.91 s.
                var speedOffset = (100f + (atkSpeed / 50f)) * Time.deltaTime;
                // An entity already full at the start of the frame waited at least one frame
                // without acting, so it joins the prior list and its ActPriority grows by one on
                // each such frame; one that only fills now goes to the common list.
                if (entity.SpeedValue >= 100)
                {
                    entity.SpeedValue = 100;
                    PriorEntityList.Add(entity);
                    entity.ActPriority++;
                }
                else
                {
                    entity.SpeedValue += speedOffset;
                    if (entity.SpeedValue >= 100)
                    {
                        entity.SpeedValue = 100;
                        CommonEntityList.Add(entity);
                    }
                }

                // SP grows by 0.3 of the same gain, also for entities already at a full gauge, and
                // is capped at SPMax.
                if (!entity.Chr.IsStateEffective(ModifierState.NotGainSP))
                {
                    entity.SP += speedOffset * 0.3f;
                    if (entity.SP > SingletonMonoBehaviour<BattleModel>.Instance.mGameData.SPMax)
                    {
                        entity.SP = SingletonMonoBehaviour<BattleModel>.Instance.mGameData.SPMax;
                    }
                }
            }

            if (PriorEntityList.Count > 1)
            {
                PriorEntityList.Sort(SortEntity);
            }
        }

        // Only one entity is chosen per frame. The others keep a full gauge and are found again on
        // the next Execute. The chosen prior entity's ActPriority returns to 0.
        if (PriorEntityList.Count > 0)
        {
            BattleManager.Instance.CurrentEntityID = PriorEntityList[0].ID;
            PriorEntityList[0].ActPriority = 0;
            actorView = BattleManager.Instance.GetEntityViewByID(BattleManager.Instance.CurrentEntityID);
            // The battle machine moves to BattleStateCommandMove before the actor's view starts
            // its turn.
            machine.ChangeState<BattleStateCommandMove>();
            actorView.ChangeState<BattleEntityStateTurnStart>();
        }
        else if (CommonEntityList.Count > 0)
        {
            if (CommonEntityList.Count > 1)
            {
                CommonEntityList.Sort(SortEntity);
            }
            BattleManager.Instance.CurrentEntityID = CommonEntityList[0].ID;
            actorView = BattleManager.Instance.GetEntityViewByID(BattleManager.Instance.CurrentEntityID);
            machine.ChangeState<BattleStateCommandMove>();
            actorView.ChangeState<BattleEntityStateTurnStart>();
        }
    }

    // 比较 优先级>速度>身法>ID
    private int SortEntity(BattleEntity entity1, BattleEntity entity2)
    {
        // Higher ActPriority, attack speed and ShenFa sort first, and ID is the final tie-break
        // with the lowest first. For example, with equal priority, attack speeds of 300 and 200
        // put the 300 entity at index 0.
        if (entity1.ActPriority != entity2.ActPriority)
        {
            return entity2.ActPriority.CompareTo(entity1.ActPriority);
        }
        var propSpeed1 = entity1.Chr.GetCurrentValue(CharacterPropertyType.AtkSpeed);
        var propSpeed2 = entity2.Chr.GetCurrentValue(CharacterPropertyType.AtkSpeed);
        if (propSpeed1 != propSpeed2)
        {
            return propSpeed2.CompareTo(propSpeed1);
        }
        var shenfa1 = entity1.Chr.GetCurrentValue(CharacterPropertyType.ShenFa);
        var shenfa2 = entity2.Chr.GetCurrentValue(CharacterPropertyType.ShenFa);
        if (shenfa1 != shenfa2)
        {
            return shenfa2.CompareTo(shenfa1);
        }

        return entity1.ID.CompareTo(entity2.ID);
    }
}

/*
 * Two battle-entity states run the action phase of a turn. BattleEntityStatePreAct's Enter
 * prepares the entity's CurrentAction. For a non-common action it resets per-target results, logs
 * the cast, takes windup and recovery times from the move's animation, sets cooldowns and fires
 * start-of-move triggers through a pooled Context. A common action only gets short fixed timings
 * and its cooldown. Execute waits out WindupDuration, then launches projectiles and hands over to
 * BattleEntityStateWaitProjectDone, goes straight to BattleEntityStateAction, or goes to
 * BattleEntityStatePostAct when no living target remains. Common actions (rest, weapon change,
 * halt, surrender, escape) are resolved on that frame instead. BattleEntityStatePreCounter checks
 * that the first target still lives before entering PreAct as a counterattack.
 */
using System;
using ByTheTale.StateMachine;
using UnityEngine;

public class BattleEntityStatePreAct : State
{
    /// <summary>
    /// Cached in Enter from the owning machine together with Entity; Execute relies on Enter having
    /// run first, since both stay null until then.
    /// </summary>
    private BattleEntityView EntityView;
    private BattleEntity Entity;
    /// <summary>
    /// Seconds summed from Time.deltaTime in Execute after Enter resets it to zero, and compared
    /// against EntityView.WindupDuration.
    /// </summary>
    private float ElapsedTime;

    public override void Enter()
    {
        base.Enter();

        ElapsedTime = 0f;
        EntityView = GetMachine<BattleEntityView>();
        Entity = EntityView.Entity;
        // Raised on the shared BattleManager at the start of every action; this state sets it but
        // never clears it.
        BattleManager.Instance.IsEntityActing = true;

        BattleAction action = Entity.CurrentAction;
        // Stays null for common actions, which keeps the effect playback at the end of Enter from
        // running for them.
        AvatarAnimInfo curAnimInfo = null;
        // Any non-common action takes the path below, which needs AtkMartialInfo, AtkMoveInfo and
        // AtkMartialData to be filled in on the action.
        if(action.ActionType != BattleActionType.CommonAction)
        {
            foreach (var target in Entity.CurrentAction.Targets)
            {
                //重置目标的伤害情况
                BattleActionResultData resultData = Entity.GetResultData(target.ID);
                resultData.Reset();
            }

            // Only a combo follow-up logs the extra combo line, formatted with the caster's name,
            // ahead of the move's own cast text.
            if (action.IsComboEffecting)
            {
                string comboEntry = Singleton<LocalizationManager>.Instance.FormatTextID("806", Entity.Chr.GetName());
                BattleManager.Instance.AppendBattleDesc(comboEntry);
            }

            //搓招描述
            string txt = action.AtkMartialInfo.GetMovesText(action.AtkMoveInfo.ID, "CastDesc");
            BattleManager.Instance.AppendBattleDesc(txt);

            var move = action.AtkMoveInfo;
            curAnimInfo = action.AtkMartialInfo.GetAnimInfo(move.AnimInfoID);
            if (curAnimInfo != null)
            {
                // Animation properties are stored in thousandths and converted to the seconds that
                // Execute compares against, so a PreAtkDuration of 350 gives a 0.35 s windup.
                EntityView.WindupDuration = curAnimInfo.GetProperty(AvatarAnimProperty.PreAtkDuration) * 0.001f;
                EntityView.RecoveryDuration = curAnimInfo.GetProperty(AvatarAnimProperty.PostAtkDuration) * 0.001f;
            }
            else
            {
                // Fallback timing when the move names no animation info: a 0.05 s windup and a 0.2
                // s recovery, while PlayAnim still receives the null info.
                EntityView.WindupDuration = 0.05f;
                EntityView.RecoveryDuration = 0.2f;
            }
            EntityView.PlayAnim(curAnimInfo);

            // Combo and chase follow-ups reuse the move without restarting its cooldown; only a
            // directly chosen move sets its CD to the move's CDTime value.
            if (!action.IsComboEffecting && !action.IsChaseEffecting)
            {
                Entity.SetMoveCD(action.AtkMartialData.ID, action.AtkMoveInfo.ID, ValueAlterMode.Set, action.AtkMoveInfo.GetProperty(MartialMoveProperty.CDTime));
            }

            // A single-use move is switched off for this entity as soon as it is cast, before any
            // hit lands.
            if(move.UseOnce)
            {
                Entity.SetMoveActive(action.AtkMartialData.ID, move.ID, false);
            }

            BattleManager.Instance.SetTail(EntityView, move);

            // The pooled context carries this entity as trigger and caster, plus the martial data,
            // to every start trigger below. It goes back to the pool only after the last of them,
            // at the Recycle call.
            Context context = ContextModel.Instance.GetContext();
            context.SetObjectArg(ContextArgType.TriggerBattleEntity, Entity);
            context.SetObjectArg(ContextArgType.CasterBattleEntity, Entity);
            context.SetObjectArg(ContextArgType.TriggerMartial, Entity.CurrentAction.AtkMartialData);

            // The moves-start trigger fires only for Martial actions, both globally and on the
            // move itself; the martial-start trigger after it fires for every non-common action.
            if(Entity.CurrentAction.ActionType == BattleActionType.Martial)
            {
                //招式释放通用触发器
                TriggerModel.Instance.TriggerEvent(CustomFunctionType.GenericEntitySpecificMovesStart, context);
                Entity.CurrentAction.AtkMoveInfo.TriggerEvent("GenericEntitySpecificMovesStart", context);
            }
            //武功释放通用触发器
            TriggerModel.Instance.TriggerEvent(CustomFunctionType.GenericEntitySpecificMartialStart, context);

            // Start-of-move attack effects and modifiers run with null target arguments, before
            // any projectile or hit exists.
            Entity.TriggerAttackEffect(null, context, AttackEffectTriggerType.OnMoveStart);
            Entity.CurrentAction.AtkMoveInfo.TakeEffect(Entity, null, null, AttackEffectTriggerType.OnMoveStart);
            Entity.CurrentAction.AtkMoveInfo.ApplyModifiers(Entity, null, AttackEffectTriggerType.OnMoveStart, context);

            ContextModel.Instance.Recycle(context);

        }
        else
        {
            // Common actions skip animation: a 0.01 s windup lets Execute resolve them almost at
            // once, and there is no recovery time.
            EntityView.WindupDuration = 0.01f;
            EntityView.RecoveryDuration = 0f;
            Entity.SetCommonActionCD(action.CommonAction);
        }

        // Effects listed on the animation info play only after every start trigger has fired.
        if (curAnimInfo != null)
        {
            var effectList = curAnimInfo.EffectList;
            if(effectList != null)
            {
                BattleManager.Instance.PlayEffects(EntityView, action, effectList);
            }
        }
    }
	
    public override void Execute()
    {
        base.Execute();

        // The check is strictly greater-than. With a 0.05 s windup and 0.02 s frames the action
        // resolves on the third frame, at 0.06 s.
        ElapsedTime += Time.deltaTime;
        if(ElapsedTime > EntityView.WindupDuration)
        {
            var action = Entity.CurrentAction;
            if(action.ActionType != BattleActionType.CommonAction)
            {
                // Dead targets are pruned from the end backwards, so RemoveAt never shifts an item
                // that has not been visited yet.
                for (int i = action.Targets.Count - 1; i >= 0; i--)
                {
                    if (!action.Targets[i].IsAlive)
                    {
                        action.Targets.RemoveAt(i);
                    }
                }

                if(action.Targets.Count > 0)
                {
                    ItemData itemData;
                    // When itemData is null, the ?. hands a null InfoID to the lookup, and
                    // projPrefabSP stays null unless that lookup succeeds.
                    Entity.Chr.TryGetEquipItem(0, out itemData);

                    string projPrefabSP = null;
                    ItemInfo itemInfo;
                    if(ItemModel.Instance.TryGetItemInfo(itemData?.InfoID, out itemInfo))
                    {
                        itemInfo.TryGetStringField(ItemInfoStringField.ProjectileSP, out projPrefabSP);
                    }

                    // The weapon's own projectile is used only for missile moves that are not of
                    // effect type Common (the plain attack) and that carry no projectile of their own.
                    bool useSelfProj = action.AtkMoveInfo.Projectile == null && projPrefabSP != null && action.AtkMoveInfo.SkillType == (int)MartialSkillType.Hidden && action.AtkMoveInfo.MoveEffectType != MoveEffectType.Common;

                    // With no projectile from either source the hit resolves at once in
                    // BattleEntityStateAction, without any waiting state.
                    if (action.AtkMoveInfo.Projectile == null && !useSelfProj)
                    {
                        machine.ChangeState<BattleEntityStateAction>();
                    }
                    else
                    {

                        // Each projectile launch costs the slot-0 weapon one durability unless its
                        // info has NoDamaged, and this applies even when the move's own projectile
                        // is the one used.
                        if(itemInfo != null && !itemInfo.CheckAttributes(ItemInfoAttributes.NoDamaged))
                        {
                            int dur = itemData.GetProperty(ItemProperty.Durability);
                            // Durability stops at zero. Reaching zero reports the item as broken,
                            // so a weapon at 1 drops to 0 and is reported on this launch, and an
                            // item already at 0 is reported again on every launch.
                            if (dur > 0)
                            {
                                dur--;
                                itemData.SetProperty(ItemProperty.Durability, dur);
                            }
                            if (dur <= 0)
                            {
                                BattleManager.Instance.RecordBrokentEquipment(Entity, itemData);
                            }
                        }

                        // One projectile view is spawned per living target and stored on the
                        // action, so BattleEntityStateWaitProjectDone can track and destroy it.
                        if (action.AtkMoveInfo.Projectile != null)
                        {
                            //用招式自己的Projectile
                            foreach (var target in Entity.CurrentAction.Targets)
                            {
                                //发射飞行道具
                                var proj = BattleManager.Instance.Projectile(Entity.ID, target.ID, action.AtkMoveInfo.Projectile);
                                Entity.CurrentAction.ProjectileViewList.Add(proj);
                            }
                        }
                        else
                        {
                            //用武器上自己的Projectile
                            foreach (var target in Entity.CurrentAction.Targets)
                            {
                                var proj = BattleManager.Instance.Projectile(Entity.ID, target.ID, projPrefabSP);
                                Entity.CurrentAction.ProjectileViewList.Add(proj);
                            }
                        }

                        machine.ChangeState<BattleEntityStateWaitProjectDone>();
                    }

                }
                else
                {
                    // Every target died during the windup, so the action skips to the post-action
                    // state without hitting anything.
                    machine.ChangeState<BattleEntityStatePostAct>();
                }
            }
            else
            {
                string name = Entity.Chr.GetName();
                // Common actions resolve in this one frame. Halt, Surrender and a successful
                // Escape set a battle result, call Over and idle the entity; Rest, ChangeWeapon
                // and a failed Escape continue to BattleEntityStateAction.
                switch (action.CommonAction.Type)
                {
                    case CommonBattleActionType.Rest:
                        int mp = Entity.Chr.GetMaxValue(CharacterPropertyType.MP);
                        int hp = Entity.Chr.GetMaxValue(CharacterPropertyType.HP);
                        // Rest restores 100 plus 15% of max MP and 100 plus 6% of max HP, halved
                        // if the entity moved this turn. With max MP 500 and max HP 1000 that is
                        // 175 and 160, or 87.5 and 80 after moving, rounded up to 88 and 80.
                        float mpRestore = 100 + mp * 0.15f;
                        float hpRestore = 100 + hp * 0.06f;
                        if (Entity.Moved)
                        {
                            mpRestore *= 0.5f;
                            hpRestore *= 0.5f;
                        }
                        string info = LocalizationManager.Instance.Format(LocalizationManager.Instance.GetText(action.CommonAction.DescID), name);
                        BattleManager.Instance.AppendBattleDesc(info);

                        int actHP = Entity.RestoreHP(Mathf.CeilToInt(hpRestore), false);
                        int actMP = Entity.RestoreMP(Mathf.CeilToInt(mpRestore), false);

                        machine.ChangeState<BattleEntityStateAction>();
                        break;
                    case CommonBattleActionType.ChangeWeapon:
                        // Text used as the weapon name when slot 0 holds nothing.
                        string weaponName = "空手";
                        if(Entity.Chr.TryGetEquipItem(0, out var weapon))
                        {
                            weaponName = weapon.GetName();
                        }
                        string weaponInfo = LocalizationManager.Instance.Format(LocalizationManager.Instance.GetText(action.CommonAction.DescID), name, weaponName);
                        EventDispatcher.Broadcast("Battle.AddRecord", weaponInfo);
                        machine.ChangeState<BattleEntityStateAction>();
                        break;
                    case CommonBattleActionType.Halt:
                        BattleManager.Instance.SetBattleResult(BattleResult.Halt);
                        string haltInfo = LocalizationManager.Instance.Format(LocalizationManager.Instance.GetText(action.CommonAction.DescID), name);
                        EventDispatcher.Broadcast("Battle.AddRecord", haltInfo);
                        BattleManager.Instance.Over();
                        machine.ChangeState<BattleEntityStateIdle>();
                        break;
                    case CommonBattleActionType.Surrender:
                        BattleManager.Instance.SetBattleResult(BattleResult.Surrender);
                        string surrenderInfo = LocalizationManager.Instance.Format(LocalizationManager.Instance.GetText(action.CommonAction.DescID), name);
                        EventDispatcher.Broadcast("Battle.AddRecord", surrenderInfo);
                        BattleManager.Instance.Over();
                        machine.ChangeState<BattleEntityStateIdle>();
                        break;
                    case CommonBattleActionType.Escape:
                        var sb = Custom.Util.GetStringBuilder();
                        sb.AppendFormat(LocalizationManager.Instance.GetText(action.CommonAction.DescID), name);

                        bool success = true;
                        // An entity under MustEscape skips the dodge rolls entirely, but the map
                        // exit check below still applies.
                        if(!Entity.Chr.IsStateEffective(ModifierState.MustEscape))
                        {
                            using (ListPool<BattleEntity>.Block(out var enemyEntityList))
                            {
                                int dodge = Entity.Chr.GetCurrentValue(CharacterPropertyType.DodgeChance);
                                // Teams are numbered 0 and 1 here, so 1 - Team selects the
                                // opposing side.
                                BattleManager.Instance.GetEntityList(1 - Entity.Team, enemyEntityList);
                                foreach (var enemyEntity in enemyEntityList)
                                {
                                    Character enemy = enemyEntity.Chr;
                                    int dodge2 = enemy.GetCurrentValue(CharacterPropertyType.DodgeChance);
                                    // One roll per enemy in [0, dodge + dodge2), failing once it
                                    // reaches dodge. With dodge 30 against an enemy's 10 the
                                    // escape passes that enemy 30 times in 40. The first failed
                                    // roll stops the loop and names that enemy.
                                    int ran = UnityEngine.Random.Range(0, dodge + dodge2);
                                    if (ran >= dodge)
                                    {
                                        success = false;
                                        sb.Append("\n").Append(LocalizationManager.Instance.GetText(ConstText.EscapeFailed));
                                        // ReplaceParam fills the ENTITY placeholder in the failure
                                        // text just appended with the blocking enemy's name.
                                        sb.ReplaceParam("ENTITY", enemy.GetName());
                                        EventDispatcher.Broadcast("Battle.ShowNormalFloatingText", Entity.ID, "逃跑失败");
                                        break;
                                    }
                                }
                            }
                        }
                        
                        // A won roll still fails when the map offers no way out. This check runs
                        // only if nothing failed yet, so at most one failure reason is appended.
                        if (success && !MapModel.Instance.CanEscape())
                        {
                            success = false;
                            sb.Append("\n").Append(LocalizationManager.Instance.GetText(ConstText.EscapeNoExit));
                            EventDispatcher.Broadcast("Battle.ShowNormalFloatingText", Entity.ID, "逃跑失败");
                        }

                        // The record is broadcast for both outcomes, before the state changes.
                        EventDispatcher.Broadcast("Battle.AddRecord", sb.ToString());
                        if (success)
                        {
                            BattleManager.Instance.SetBattleResult(BattleResult.PlayerEscape);
                            BattleManager.Instance.Over();
                            machine.ChangeState<BattleEntityStateIdle>();
                        }
                        else
                        {
                            machine.ChangeState<BattleEntityStateAction>();
                        }
                        // The pooled builder is returned only after ToString has been taken; sb
                        // must not be used past this point.
                        Custom.Util.RecycleStringBuiler(sb);
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Entry is refused while the unique QuestMessage panel is open.
    /// </summary>
    public override bool CanEnter => !SingletonMonoBehaviour<UIManager>.Instance.IsUniquePanelOpened(PanelEnum.QuestMessage);
}

/// <summary>
/// A short bridge state for counterattacks. It caches the counterattack's first target, then on the
/// first Execute either enters PreAct with a floating label or goes idle if that target is dead.
/// </summary>
public class BattleEntityStatePreCounter : State
{
    private BattleEntityView mEntityView;
    private BattleEntity mEntity;
    private BattleEntity mTargetEntity;

    public override void Enter()
    {
        base.Enter();
        mEntityView = GetMachine<BattleEntityView>();
        mEntity = mEntityView.Entity;
        // Only Targets[0] is read, so CurrentAction must already hold at least one target when
        // this state is entered.
        mTargetEntity = mEntity.CurrentAction.Targets[0];
    }

    public override void Execute()
    {
        base.Execute();

        if (mTargetEntity.IsAlive)
        {
            mEntityView.ChangeState<BattleEntityStatePreAct>();
            // The label is broadcast after the state change is requested, with the entity's ID and
            // a cyan rich-text string.
            EventDispatcher.Broadcast("Battle.ShowBesideFloatingText", mEntity.ID, "<color=#00ffff>反击</color>");
        }
        else
        {
            mEntityView.ChangeState<BattleEntityStateIdle>();
        }
    }
}

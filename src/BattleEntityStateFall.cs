/*
 * Handles an entity's fall in battle. It plays the fall animation, frees the entity's grid cell,
 * and fires fall, per-martial death and modifier death triggers through pooled contexts. It then
 * detaches the fallen character from the aura modifiers it supplies to other living entities,
 * reassigning or removing them. Finally it drops its applied auras, refreshes its ZhenFa, removes
 * its turn-limited terrain effects, hides its circle and clears round flags. All of this happens
 * in Enter; Execute adds nothing.
 */
using DG.Tweening;
using System.Collections.Generic;
using ByTheTale.StateMachine;

public class BattleEntityStateFall : State
{
    private BattleEntityView mEntityView;
    private BattleEntity mEntity;

    public override void Enter()
    {
        base.Enter();
        mEntityView = GetMachine<BattleEntityView>();
        mEntity = mEntityView.Entity;
        mEntityView.PlayAtkMartialAnim(AvatarAnimType.Fall);
        // The callback runs after the fall clip finishes, so the half-second fade and the
        // billboard hide follow the animation instead of starting with it.
        mEntityView.AnimPlayer.OnFinish = () =>
        {
            mEntityView.AnimPlayer.Sprite.DOFade(0, 0.5f);
            EventDispatcher.Broadcast("Battle.HideBillboard", mEntity.ID);
        };

        BattleGridCell cell;
        BattleManager.Instance.mGrid.TryGetCell(mEntity.GridPos, out cell);
        // The cell is cleared only if it still records this entity, so a cell already taken by
        // another entity is left alone.
        if (cell.EntityId == mEntity.ID)
        {
            cell.EntityId = -1;
        }

        Context context = ContextModel.Instance.GetContext();
        context.SetObjectArg(ContextArgType.MurdererBattleEntity,
            BattleManager.Instance.GetEntityByID(mEntity.MurdererID));
        context.SetObjectArg(ContextArgType.TriggerBattleEntity, mEntity);
        TriggerModel.Instance.TriggerEvent(CustomFunctionType.GenericEntityFall, context);

        // One context is reused across every equipped martial type; ClearCache runs between the
        // primary and secondary martial triggers of each type.
        using (ListPool<int>.Block(out var martialTypes))
        {
            mEntity.Chr.GetEquipedMartialTypeList(martialTypes);
            foreach (int martialType in martialTypes)
            {
                context.SetIntArg(ContextArgType.TriggerMartialType, martialType);
                if (mEntity.Chr.TryGetEquipedMartial(martialType, out var m))
                {
                    context.SetObjectArg(ContextArgType.TriggerMartial, m);
                    TriggerModel.Instance.TriggerEvent(CustomFunctionType.MartialDeath, context);
                }

                context.ClearCache();

                if (mEntity.Chr.TryGetEquipedSecondMartial(martialType, out m))
                {
                    context.SetObjectArg(ContextArgType.TriggerMartial, m);
                    TriggerModel.Instance.TriggerEvent(CustomFunctionType.SecondMartialDeath, context);
                }
            }
        }

        ContextModel.Instance.Recycle(context);

        // A second context carries only the murderer and the fallen entity into the modifier death
        // trigger.
        context = ContextModel.Instance.GetContext();
        context.SetObjectArg(ContextArgType.MurdererBattleEntity,
            BattleManager.Instance.GetEntityByID(mEntity.MurdererID));
        context.SetObjectArg(ContextArgType.TriggerBattleEntity, mEntity);
        mEntity.TriggerModifierEffect(CustomFunctionType.ModifierDeath, context);
        ContextModel.Instance.Recycle(context);

        foreach (var pair in BattleManager.Instance.mEntities)
        {
            var e = pair.Value;
            // Skips null entries, entities without a character, dead entities and the fallen
            // entity itself.
            if (e?.Chr == null || !e.IsAlive || e.ID == mEntity.ID)
            {
                continue;
            }
        
            e.Chr.RemoveModifierOnCasterDie(mEntity.Chr.ID);

            // The aura lookup uses the fallen entity's ID, so it gives the same answer for every
            // e; when it fails, no aura work happens for anyone.
            if (!BattleManager.Instance.TryGetAuras(mEntity.ID, out var auras))
            {
                continue;
            }

            foreach (var ck in auras)
            {
                if (!BattleModel.Instance.TryGetAura(ck, out var auraInfo) || string.IsNullOrEmpty(auraInfo.AttachedModifierID))
                {
                    continue;
                }

                // AuraModifierSourceCharacters maps a modifier ID to the character IDs supplying
                // it to e; only lists that contained the fallen character go on.
                if (!e.AuraModifierSourceCharacters.TryGetValue(auraInfo.AttachedModifierID, out var chrList))
                {
                    continue;
                }

                if (!chrList.Remove(mEntity.Chr.ID))
                {
                    continue;
                }

                // With no source left the modifier is removed. Otherwise the last remaining source
                // becomes its caster: for sources [A, B, C] where C falls, the list becomes [A, B]
                // and B is set as caster. If the modifier can't be found, it is re-added under B.
                if (chrList.Count == 0)
                {
                    e.Chr.RemoveModifier(auraInfo.AttachedModifierID, true);
                }
                else
                {
                    if (!e.Chr.TryGetFirstModifierID(auraInfo.AttachedModifierID, out var dstModID))
                    {
                        e.Chr.AddAuraModifier(chrList[^1], auraInfo.AttachedModifierID, e.CurrentTurn, -1, 1);
                        continue;
                    }

                    var m = ModifierModel.Instance.GetModifier(dstModID);
                    if (m != null)
                    {
                        m.CasterID = chrList[^1];
                    }
                    else
                    {
                        e.Chr.AddAuraModifier(chrList[^1], auraInfo.AttachedModifierID, e.CurrentTurn, -1, 1);
                    }
                }
            }
        }

        // Runs after every entity is processed, so the fallen entity's aura list is available
        // throughout the loop above.
        BattleManager.Instance.AppliedAuras.Remove(mEntity.ID);

        if (BattleManager.Instance.TryGetZhenFaID(mEntity, out var zhenFaID))
        {
            ZhenFaData zhenFa = BattleManager.Instance.GetZhenFaData(mEntity.Team, zhenFaID);
            BattleManager.Instance.UpdateZhenFa(zhenFa);
        }
        
        BattleManager.Instance.RemoveTrunLimitedTerrainEffectsOnOwnerDie(mEntity);

        mEntity.ShowCircle(false);
        mEntity.RoundFlagMap.Clear();
    }

    public override void Execute()
    {
        base.Execute();
    }
}

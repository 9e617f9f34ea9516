// The behaviour-tree prefabs that MapEntityAIManager loads by name ("MapEntityAI.prefab",
// "DiscipleAI.prefab"). The first commit has no tree assets, so each tree is built here in its plainest
// working form from the task classes: each condition picks a target that EAIActionMoveTo walks to and
// its action then runs; the interaction conditions branch on the interaction type that
// EAIConditionInteraction / DAIConditionInteraction draw.
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

public static class AITreePrefabs
{
    public static void Register()
    {
        RegisterTree("MapEntityAI", BuildEntityTree());
        RegisterTree("DiscipleAI", BuildDiscipleTree());
    }

    static void RegisterTree(string name, Task root)
    {
        var asset = ScriptableObject.CreateInstance<ExternalBehavior>();
        asset.BehaviorSource.RootTask = root;
        // Every task's mAIData field is bound to this one variable when a tree is built.
        asset.BehaviorSource.Variables.Add(new SharedAIData { Name = "AIData", IsShared = true });
        // A prefab asset: its BehaviorTree starts only in the instances the game makes of it.
        GameObject go = Engine.CreatePrefab(name, typeof(BehaviorTree));
        var tree = go.GetComponent<BehaviorTree>();
        tree.ExternalBehavior = asset;
        // Each Tick from MapEntityAIManager starts a new pass once the previous one finished.
        tree.RestartWhenComplete = true;
    }

    static Task Seq(params Task[] children) => With(new Sequence(), children);
    static Task Sel(params Task[] children) => With(new Selector(), children);
    // Many actions succeed whenever they find a target (some always), so where several stand side by
    // side one of them is drawn at random each time.
    static Task Rnd(params Task[] children) => With(new RandomSelector(), children);

    static Task With(ParentTask parent, Task[] children)
    {
        foreach (Task child in children)
            parent.AddChild(child);
        return parent;
    }

    static Task MoveTo() => new EAIActionMoveTo();

    static Task BuildEntityTree()
    {
        Task needs = Sel(
            Seq(new EAIConditionSleep(), MoveTo(), new EAIActionSleep()),
            Seq(new EAIConditionHungry(), Sel(new EAIActionEat(),
                Seq(new EAIConditionBuyFood(), MoveTo(), new EAIActionBuyFood(), new EAIActionEat()))),
            Seq(new EAIConditionHeal(), Sel(new EAIActionTakeMedicine(), Seq(MoveTo(), new EAIActionHeal()))),
            new EAIActionEncounter(),
            Seq(new EAIConditionNeedWork(), MoveTo(), new EAIActionWork()),
            new EAIActionUseItem(),
            Seq(new EAIConditionInteraction(), Sel(
                Seq(new EAIConditionInteractionSocial(), Rnd(new EAIActionWooPlayer(), new EAIActionChase(),
                    new EAIActionMarryPlayer(), new EAIActionMarry(), new EAIActionBreakupPlayer(), new EAIActionBreakup(),
                    new EAIActionDivorcePlayer(), new EAIActionDivorce(), new EAIActionGiftPlayer(), new EAIActionGift(),
                    new EAIActionBecomeGoodFriend(), new EAIActionMakeFriend(), new EAIActionVisit(), new EAIActionTalk())),
                Seq(new EAIConditionInteractionGrow(), Rnd(
                    Seq(new EAIConditionTrain(), MoveTo(), new EAIActionTrain()),
                    Seq(new EAIConditionRead(), MoveTo(), new EAIActionRead()),
                    Seq(new EAIConditionZazen(), MoveTo(), new EAIActionZazen()),
                    new EAIActionUseMartialPaper(), new EAIActionLearnMartialFromBook())),
                // Selling at the pawnshop is trade too; as a need it would hold anyone under 100 coins
                // there every pass, since its action succeeds whether or not anything is sold.
                Seq(new EAIConditionInteractionShopping(), Rnd(
                    Seq(new EAIConditionBuyWeapon(), MoveTo(), new EAIActionBuyWeapon()),
                    Seq(new EAIConditionBuyArmor(), MoveTo(), new EAIActionBuyArmor()),
                    Seq(new EAIConditionBuyCloth(), MoveTo(), new EAIActionBuyCloth()),
                    Seq(new EAIConditionBuyMedicine(), MoveTo(), new EAIActionBuyMedicine()),
                    Seq(new EAIConditionSellGoods(), MoveTo(), new EAIActionSellGoods()))),
                Seq(new EAIConditionInteractionEntertainment(), Rnd(
                    Seq(new EAIConditionGamble(), MoveTo(), new EAIActionGamble()),
                    Seq(new EAIConditionWhore(), MoveTo(), new EAIActionWhore()),
                    Seq(new EAIConditionBuyWine(), MoveTo(), new EAIActionBuyWine(), new EAIActionDrink()),
                    Seq(new EAIConditionPerformMartial(), MoveTo(), new EAIActionPerformMartial()))),
                Seq(new EAIConditionDoGood(), Rnd(new EAIActionPunish(), new EAIActionPreach(), new EAIActionCure(),
                    new EAIActionGiveTip(), Seq(new EAIConditionConfession(), MoveTo(), new EAIActionConfession()))),
                Seq(new EAIConditionDoEvil(), Rnd(new EAIActionRevengePlayer(), new EAIActionRevenge(), new EAIActionRob(),
                    new EAIActionStole(), new EAIActionHarass(), new EAIActionHatred(), new EAIActionCompete())))),
            new EAIActionTravel(),
            Rnd(Seq(new EAIConditionWork(), MoveTo(), new EAIActionWork()), new EAIActionWalkAround()));
        // Followers fail CheckFollow; for them only the companion check runs.
        return Sel(Seq(new EAIConditionCheckFollow(), needs), new EAIActionCheckMate());
    }

    static Task BuildDiscipleTree()
    {
        return Sel(
            Seq(new DAIConditionInteraction(), Sel(
                Seq(new DAIConditionInteractionSocial(), Rnd(new DAIActionChase(), new DAIActionMarry(),
                    new DAIActionSeparate(), new DAIActionDivorce(), new DAIActionArgue(), new DAIActionInsult(),
                    new DAIActionHarass(), new DAIActionCompete(), new DAIActionJoke(), new DAIActionTalk())),
                Seq(new DAIConditionInteractionEntertainment(), new DAIConditionVisitGarden(), MoveTo(),
                    new DAIActionVisitGarden()))),
            new DAIActionWalkAround());
    }
}

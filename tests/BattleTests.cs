using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[Collection("Game")]
public class BattleTests
{
    readonly BootedGame game;
    public BattleTests(BootedGame game) { this.game = game; }

    /// <summary>A grown fighter made by the game's character generator: HP comes from age and GenGu,
    /// attack from strength (LvLi); it enters the fight unhurt.</summary>
    static Character Fighter(int strength)
    {
        Character chr = CharacterModel.Instance.GenerateCharacter("player");
        chr.Age = 20;
        chr.SetStatRawValue(CharacterPropertyType.GenGu, 10);
        chr.SetStatRawValue(CharacterPropertyType.LvLi, strength);
        SingletonMonoBehaviour<CharacterStatUtility>.Instance.UpdateAllStat(chr);
        chr.SetStatRawValue(CharacterPropertyType.HP, chr.GetMaxValue(CharacterPropertyType.HP));
        return chr;
    }

    [Fact]
    public void ACompeteWithAnNpcIsFoughtFromThePreparePanelToTheResult()
    {
        Assert.True(game.DataLoaded);
        NewGameSetup.EnsureGameLoaded();
        BattleManager battle = BattleManager.Instance;
        Assert.Equal(BattleState.Exited, battle.BattleState);
        Character hero = Fighter(1000);
        Character foe = Fighter(0);
        bool auto = battle.mAutoBattle;
        // The fight runs on engine time (speed gauges fill by Time.deltaTime), as on the running map.
        float timeScale = Time.timeScale;
        Time.timeScale = 1f;
        var states = new List<string>();
        var damage = new List<(BattleValueType type, int entity, int value)>();
        System.Action<BattleValueType, int, int> onValue = (t, id, v) => damage.Add((t, id, v));
        EventDispatcher.AddListener(Events.EventType.Battle_AddFloatingValue, onValue);
        try
        {
            // The NPC's compete interaction: its character against the player's fighter.
            new CharacterEntity { ID = "tests-battle-npc", TargetID = foe.ID }.CompetePlayer(BattleType.Compete, hero.ID);
            Assert.True(battle.IsBattleEnemy(foe.ID));
            // A second battle is refused while this one is set.
            Assert.False(battle.TryPrepareBattle(BattleType.Compete, BattleSettings.None, new List<int> { foe.ID }, new List<int> { hero.ID }));
            var prepare = BootedGame.Panel<PanelBattlePrepare>();
            Assert.NotNull(prepare);

            // Auto battle by the prepare panel's toggle, then its start button: the fade, EnterBattle,
            // the battle panel opens and starts the battle, whose states hand out the turns.
            prepare.GetComponentsInChildren<Toggle>(true).First(t => t.gameObject.name == "Toggle").isOn = true;
            Assert.True(Engine.Click(NewGameSetup.ButtonNamed(prepare, "PrepareDoneBtn").gameObject));
            Assert.True(Engine.RunUntil(() =>
            {
                string name = battle.currentState?.GetType().Name;
                if (states.Count == 0 || states[states.Count - 1] != name) states.Add(name);
                return battle.IsCurrentState<BattleStateOver>();
            }, 3000), string.Join(",", states) + " | open: " + string.Join(",", Object.FindObjectsOfType<PanelBase>().Where(p => p.isOpen).Select(p => p.GetType().Name)));
            Assert.Equal(new[] { nameof(BattleStatePrepare), nameof(BattleStateInit), nameof(BattleStateIdle), nameof(BattleStateCommandMove) },
                states.Skip(1).Take(4));
            Assert.Contains(nameof(BattleStateAttack), states);

            // The strong fighter's normal attack (the fist's normal move) knocked the NPC out.
            Assert.Equal(BattleResult.PlayerWin, battle.GetBattleResult());
            BattleEntity foeEntity = battle.GetEntityByChrID(foe.ID);
            Assert.False(foeEntity.IsAlive);
            Assert.Contains(damage, d => d.type == BattleValueType.WaigongDmg && d.entity == foeEntity.ID && d.value >= 200);
            Assert.True(battle.GetEntityByChrID(hero.ID).IsAlive);
            var overPanel = BootedGame.Panel<PanelBattleOver>();
            Assert.NotNull(overPanel);

            // Leaving from the result panel (it closes after a quarter second) clears the field.
            Engine.RunFrames(30);
            Assert.True(Engine.Click(NewGameSetup.ButtonNamed(overPanel, "CloseBtn").gameObject));
            Engine.RunFrames(2);
            Assert.Equal(BattleState.Exited, battle.BattleState);
            Assert.False(battle.IsBattleEnemy(foe.ID));
            Assert.Empty(battle.GetEntityMap());
        }
        finally
        {
            EventDispatcher.RemoveListener(Events.EventType.Battle_AddFloatingValue, onValue);
            battle.ForceToExit();
            battle.mAutoBattle = auto;
            Time.timeScale = timeScale;
            CharacterModel.Instance.RemoveChr(hero.ID);
            CharacterModel.Instance.RemoveChr(foe.ID);
        }
    }

    [Fact]
    public void LeavingToTheTitleClearsABattleThatWasOnlyPrepared()
    {
        Assert.True(game.DataLoaded);
        NewGameSetup.EnsureGameLoaded();
        BattleManager battle = BattleManager.Instance;
        Character hero = Fighter(10);
        Character foe = Fighter(10);
        var players = new List<int> { hero.ID };
        var enemies = new List<int> { foe.ID };
        try
        {
            Assert.True(battle.TryPrepareBattle(BattleType.Compete, BattleSettings.None, players, enemies));
            Assert.NotNull(BootedGame.Panel<PanelBattlePrepare>());
            // As the options' return to the title (PanelOption.EndGame) leaves a battle.
            battle.ForceToExit();
            Assert.Null(BootedGame.Panel<PanelBattlePrepare>());
            Assert.False(battle.IsBattleEnemy(foe.ID));
            Assert.True(battle.TryPrepareBattle(BattleType.Compete, BattleSettings.None, players, enemies));
        }
        finally
        {
            battle.ForceToExit();
            CharacterModel.Instance.RemoveChr(hero.ID);
            CharacterModel.Instance.RemoveChr(foe.ID);
        }
    }
}

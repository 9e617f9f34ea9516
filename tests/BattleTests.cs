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

    /// <summary>
    /// A disciple at home up for a spar: awake (the detail turns asleep or meditating people away) and not yet
    /// sparred today (he says no until the next day), and not the one given; game time runs till one is.
    /// </summary>
    internal static CharacterEntity SparringDisciple(int besides = -1)
    {
        CharacterEntity found = null;
        bool Free() => (found = MapEntityModel.Instance.mUserData.mEntityDataDict.Values.OfType<CharacterEntity>().FirstOrDefault(e =>
            e.TargetID != CharacterModel.Instance.mUserData.LeaderChrID && e.TargetID != besides && CharacterModel.Instance.GetPlayerChrIDList().Contains(e.TargetID)
            && e.LocationID == MapModel.Instance.mUserData.LocationID && e.CheckState(EntityState.Normal) && !e.TryGetTempValue(EntityTempValue.CompeteFlag, out _)
            && SchoolModel.Instance.GetWorkData(e.TargetID) is not { Dispatch: DispatchType.Sleeping or DispatchType.Introspection })) != null;
        if (!Free())
            Assert.True(BuildingTests.RunTime(Free, 3000));
        return found;
    }

    /// <summary>
    /// The leader asks a disciple at home for a spar: the party walks to him and his detail's compete
    /// interaction is clicked; the battle prepare panel opens (one who went to sleep meanwhile turns the
    /// leader away, and another is asked); not the one given. Returns the disciple's character.
    /// </summary>
    internal static Character Spar(int besides = -1)
    {
        NewGameSetup.EnsureSchoolConfirmed();
        WorldDataTests.GoHome();
        for (int i = 0; i < 5; i++)
        {
            var disciple = SparringDisciple(besides);
            WorldDataTests.WalkTo(disciple);
            WorldDataTests.Interact(disciple, GeneralInteractionType.Compete);
            UIManager.Instance.CloseUnique(PanelEnum.EntityDetail);
            if (BootedGame.Panel<PanelBattlePrepare>() != null)
                return CharacterModel.Instance.GetChrByID(disciple.TargetID);
        }
        Assert.Fail(string.Join(" | ", RecordModel.Instance.mUserData.RecordList.TakeLast(3).Select(r => r.Text)));
        return null;
    }

    /// <summary>
    /// The leader takes up the fist art that has an active move, on his detail's tabs at home: his weapon's
    /// slot is clicked (it goes to the vault: he fights bare-handed), the art's manual is bought and collected
    /// where it isn't yet, learned by the training tab's learn button and set in the martial tab's fist
    /// slot. Returns the weapon he put down.
    /// </summary>
    internal static ItemData TakeUpChangquan(Character leader)
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var detail = LeftoverTests.CollectChangquan(leader.ID);
        detail.CharacterDetailUI.TabToggleItemList.GetItem(4).GetComponent<Toggle>().isOn = true;
        Engine.RunFrames(2);
        leader.TryGetEquipItem((int)EquipmentPosition.Weapon, out ItemData weapon);
        if (weapon != null)
            Assert.True(Engine.Click(detail.GetComponentInChildren<CharacterUIEquipPanel>().EquipmentItemList.GetItem((int)EquipmentPosition.Weapon).Find("bg2").gameObject));
        Assert.False(leader.TryGetEquipItem((int)EquipmentPosition.Weapon, out _));
        if (!leader.MartialSkills.ContainsKey("changquan"))
        {
            detail.CharacterDetailUI.TabToggleItemList.GetItem(3).GetComponent<Toggle>().isOn = true;
            Engine.RunFrames(2);
            Assert.True(Engine.Click(NewGameSetup.ButtonNamed(detail, "LearnMartialBtn").gameObject));
            LeftoverTests.Pick(BootedGame.Panel<PanelSelectMartialList>(), "changquan");
        }
        detail.CharacterDetailUI.TabToggleItemList.GetItem(1).GetComponent<Toggle>().isOn = true;
        Engine.RunFrames(2);
        var martial = detail.GetComponentInChildren<CharacterUIMartialPanel>();
        int type = MartialSkillModel.Instance.GetSkillInfoByID("changquan").TypeList[0];
        Assert.True(Engine.Click(martial.mMartialSkillItemList.GetItem(type).Find("MainMartial").gameObject));
        LeftoverTests.Pick(BootedGame.Panel<PanelCharacterMartialList>(), "changquan");
        Assert.Equal("changquan", leader.GetEquipedMartialSkillByType(type)?.ID);
        UIManager.Instance.Close(detail);
        return weapon;
    }

    /// <summary>The lines of the battle's record, as the battle screen shows them.</summary>
    static List<string> RecordLines(PanelBattle panel) =>
        Enumerable.Range(0, panel.RecordItemList.Count).Select(i => panel.RecordItemList.GetItem(i).GetComponent<TMPro.TextMeshProUGUI>().text).ToList();

    [Fact]
    public void ACompeteWithAnNpcIsFoughtFromThePreparePanelToTheResult()
    {
        Assert.True(game.DataLoaded);
        NewGameSetup.EnsureSchoolConfirmed();
        BattleManager battle = BattleManager.Instance;
        Assert.Equal(BattleState.Exited, battle.BattleState);
        Character hero = CharacterModel.Instance.GetLeader();
        bool auto = battle.mAutoBattle;
        // The fight runs on engine time (speed gauges fill by Time.deltaTime), as on the running map.
        float timeScale = Time.timeScale;
        Time.timeScale = 1f;
        // The world clock runs, as on the map (its tick refills every character's HP and MP); a set battle holds it.
        var clock = TimeModel.Instance;
        var (stop, speed) = (clock.TimeStop, clock.PlayerTimeScale);
        var states = new List<string>();
        var damage = new List<(BattleValueType type, int entity, int value)>();
        System.Action<BattleValueType, int, int> onValue = (t, id, v) => damage.Add((t, id, v));
        int chases = 0;
        System.Action<int, string> onBeside = (id, text) => chases += text.Contains("追击") ? 1 : 0;
        try
        {
            // The disciple's compete interaction: his character against the leader.
            (clock.TimeStop, clock.PlayerTimeScale) = (0, 1);
            Character foe = Spar();
            int experience = hero.GetCurrentValue(CharacterPropertyType.Experience), attack = hero.GetCurrentValue(CharacterPropertyType.Atk);
            EventDispatcher.AddListener(Events.EventType.Battle_AddFloatingValue, onValue);
            Assert.True(battle.IsBattleEnemy(foe.ID));
            // A second battle is refused while this one is set.
            Assert.False(battle.TryPrepareBattle(BattleType.Compete, BattleSettings.None, new List<int> { foe.ID }, new List<int> { hero.ID }));
            var prepare = BootedGame.Panel<PanelBattlePrepare>();

            // Auto battle by the prepare panel's toggle, then its start button: the fade, EnterBattle,
            // the battle panel opens and starts the battle, whose states hand out the turns.
            prepare.GetComponentsInChildren<Toggle>(true).First(t => t.gameObject.name == "Toggle").isOn = true;
            EventDispatcher.AddListener("Battle.ShowBesideFloatingText", onBeside);
            UnityEngine.Random.InitState(1); // the same draws whichever tests ran before
            Assert.True(Engine.Click(NewGameSetup.ButtonNamed(prepare, "PrepareDoneBtn").gameObject));
            Assert.True(Engine.RunUntil(() =>
            {
                string name = battle.currentState?.GetType().Name;
                if (states.Count == 0 || states[states.Count - 1] != name) states.Add(name);
                return battle.IsCurrentState<BattleStateOver>();
            }, 20000), string.Join(",", states) + " | open: " + string.Join(",", Object.FindObjectsOfType<PanelBase>().Where(p => p.isOpen).Select(p => p.GetType().Name)));
            Assert.Equal(new[] { nameof(BattleStatePrepare), nameof(BattleStateInit), nameof(BattleStateIdle), nameof(BattleStateCommandMove) },
                states.Skip(1).Take(4));
            Assert.Contains(nameof(BattleStateAttack), states);

            // The leader (the stronger founder) mostly wins, by some forty blows of the fist's normal move;
            // whoever fell was knocked out by the other's blows, and the winner still stands.
            BattleResult result = battle.GetBattleResult();
            Assert.Contains(result, new[] { BattleResult.PlayerWin, BattleResult.PlayerLose });
            Character loser = result == BattleResult.PlayerWin ? foe : hero, winner = result == BattleResult.PlayerWin ? hero : foe;
            BattleEntity loserEntity = battle.GetEntityByChrID(loser.ID);
            Assert.False(loserEntity.IsAlive);
            Assert.Equal(0, loser.GetCurrentValue(CharacterPropertyType.HP)); // the clock stands while a battle is set
            Assert.Contains(damage, d => d.type == BattleValueType.WaigongDmg && d.entity == loserEntity.ID && d.value > 0);
            Assert.True(battle.GetEntityByChrID(winner.ID).IsAlive);
            Assert.True(chases > 0); // a plain blow now and then chases with another (追击)
            var overPanel = BootedGame.Panel<PanelBattleOver>();
            Assert.NotNull(overPanel);
            // the leader's row tells the 潜力 the fight gave him
            Assert.NotEqual("0", overPanel.MsgList.GetItem(0).GetComponentsInChildren<TMPro.TextMeshProUGUI>(true).First(t => t.name == "PotentialValue").text);
            // a dodged blow's line in the battle's record names who dodged: the one struck at (对方), as a parry's line does
            var lines = RecordLines(BootedGame.Panel<PanelBattle>());
            Assert.All(lines.Where(l => l.Contains("避开了这一招")), l => Assert.EndsWith("\n对方一闪身，避开了这一招。", l));

            // its switch button (隐藏结算) hides the result's rows
            var switchBtn = NewGameSetup.ButtonNamed(overPanel, "SwitchBtn");
            Assert.True(Engine.Click(switchBtn.gameObject));
            Assert.False(overPanel.MsgList.gameObject.activeInHierarchy);
            Assert.Equal("显示结算", switchBtn.GetComponentInChildren<TMPro.TextMeshProUGUI>(true)?.text); // and its label turns (the label stood on another object)
            // Leaving from the result panel (it closes after a quarter second) clears the field.
            Engine.RunFrames(30);
            Assert.True(Engine.Click(NewGameSetup.ButtonNamed(overPanel, "CloseBtn").gameObject));
            Engine.RunFrames(2);
            Assert.Equal(BattleState.Exited, battle.BattleState);
            Assert.False(battle.IsBattleEnemy(foe.ID));
            Assert.Empty(battle.GetEntityMap());
            // the fight's 阅历 (a fifth of it) goes into the leader's attack at once
            Assert.True(hero.GetCurrentValue(CharacterPropertyType.Experience) >= experience + 5);
            Assert.True(hero.GetCurrentValue(CharacterPropertyType.Atk) > attack);
        }
        finally
        {
            EventDispatcher.RemoveListener(Events.EventType.Battle_AddFloatingValue, onValue);
            EventDispatcher.RemoveListener("Battle.ShowBesideFloatingText", onBeside);
            battle.ForceToExit();
            battle.mAutoBattle = auto;
            Time.timeScale = timeScale;
            (clock.TimeStop, clock.PlayerTimeScale) = (stop, speed);
        }
    }

    [Fact]
    public void LeavingToTheTitleFromTheBattleScreensMenuClearsTheBattle()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        BattleManager battle = BattleManager.Instance;
        bool auto = battle.mAutoBattle;
        try
        {
            Character foe = Spar();
            var prepare = BootedGame.Panel<PanelBattlePrepare>();
            prepare.GetComponentsInChildren<Toggle>(true).First(t => t.gameObject.name == "Toggle").isOn = false;
            Assert.True(Engine.Click(NewGameSetup.ButtonNamed(prepare, "PrepareDoneBtn").gameObject));
            Assert.True(Engine.RunUntil(() => BootedGame.Panel<PanelBattle>()?.Container["CommandRoot"].Active == true, 3000));
            // the battle screen's menu opens the options, whose return to the title ends the battle too
            Assert.True(Engine.Click(BootedGame.Panel<PanelBattle>().transform.Find("root/ResidentActions/MenuBtn").gameObject));
            Assert.True(Engine.Click(NewGameSetup.ButtonNamed(BootedGame.Panel<PanelOption>(), "RestartBtn").gameObject));
            Assert.True(ArchiveLoadTests.AnswerYesUntil(() => BootedGame.Panel<PanelLogin>() != null));
            Engine.RunFrames(3);
            Assert.Null(BootedGame.Panel<PanelBattle>());
            Assert.Equal(BattleState.Exited, battle.BattleState);
            Assert.False(battle.IsBattleEnemy(foe.ID));
            Assert.Equal(1f, Time.timeScale); // the options paused the battle: the title and a new game run again
        }
        finally
        {
            battle.ForceToExit();
            battle.mAutoBattle = auto;
        }
    }

    /// <summary>As the engine sends a collider's mouse message when the pointer ray enters, leaves or presses it.</summary>
    internal static void Mouse(BattleGridCell cell, string message) =>
        typeof(BattleGridCell).GetMethod(message, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(cell, null);

    [Fact]
    public void OnItsTurnThePlayerWalksBesideTheFoeAndStrikesWithAnActiveMove()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        BattleManager battle = BattleManager.Instance;
        Character hero = CharacterModel.Instance.GetLeader();
        hero.EquipMartials.TryGetValue(3, out string fist);
        ItemData weapon = null;
        bool auto = battle.mAutoBattle;
        float timeScale = Time.timeScale;
        Time.timeScale = 1f;
        var damage = new List<(BattleValueType type, int entity, int value)>();
        System.Action<BattleValueType, int, int> onValue = (t, id, v) => damage.Add((t, id, v));
        EventDispatcher.AddListener(Events.EventType.Battle_AddFloatingValue, onValue);
        try
        {
            weapon = TakeUpChangquan(hero); // he fights bare-handed with the fist art that has an active move
            Character foe = Spar();
            var prepare = BootedGame.Panel<PanelBattlePrepare>();
            prepare.GetComponentsInChildren<Toggle>(true).First(t => t.gameObject.name == "Toggle").isOn = false;
            UnityEngine.Random.InitState(3); // the same draws whichever tests ran before
            Assert.True(Engine.Click(NewGameSetup.ButtonNamed(prepare, "PrepareDoneBtn").gameObject));
            BattleEntity heroEntity = null;
            bool CommandShown() => BootedGame.Panel<PanelBattle>()?.Container["CommandRoot"].Active == true;
            Assert.True(Engine.RunUntil(() => (heroEntity = battle.GetEntityByChrID(hero.ID)) != null
                && battle.CurrentEntityID == heroEntity.ID && CommandShown(), 3000));
            Engine.ClearLog();
            var panel = BootedGame.Panel<PanelBattle>();
            Assert.False(panel.Container["PauseBg"].Active); // the fight runs: no pause backdrop
            BattleEntity foeEntity = battle.GetEntityByChrID(foe.ID);
            // A strike can be dodged or parried (the game's own rolls): the foe then takes its turn, and
            // on the hero's next one he strikes again, as a player would, till one lands (the disciple
            // stands some forty of them).
            bool Landed() => damage.Any(d => d.type == BattleValueType.WaigongDmg && d.entity == foeEntity.ID && d.value > 0);
            // He strikes from the foe's side or back where he can reach it (back-stab: 6% crit chance a level), till
            // one of his blows lands as a crit and one plainly.
            List<string> Lines() => RecordLines(panel);
            List<string> Blows(bool crit) => Lines().Where(l => l.StartsWith($"{hero.GetName()}一拳打向") && l.Contains("受外功伤害") && l.Contains("暴击！") == crit).ToList();
            int Stab(BattleGridCell c) => battle.GetBackStabLevel(c.AxialPos, foeEntity);
            // his 内力 as the battle screen shows it on his turn ("156/156"), and 冲拳's cost as its move slot's tooltip reads it
            int Inner() => int.Parse(panel.Container["CurrentEntityRoot"]["MPText"].TextMeshProUGUI.text.Split('/')[0]);
            var tip = panel.MoveItemList.GetItem(0).GetComponent<ToolTip>();
            tip.OnPointerEnter(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
            Engine.RunFrames(2);
            Assert.Matches(@"^\d+$", BootedGame.Panel<PanelMovesInfo>().MPText.text); // was 无: 冲拳 cost nothing
            int cost = int.Parse(BootedGame.Panel<PanelMovesInfo>().MPText.text);
            tip.OnPointerExit(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
            for (int turn = 1; !Landed() || Blows(true).Count == 0 || Blows(false).Count == 0; turn++)
            {
                Assert.True(turn <= 30, "thirty strikes gave no crit");
                Assert.False(battle.IsCurrentState<BattleStateOver>());
                if (Inner() < cost) // short of 内力 for 冲拳, he rests (S) this turn
                {
                    Engine.TapKey(KeyCode.S);
                    Assert.True(Engine.RunUntil(() => battle.IsCurrentState<BattleStateCommandMove>() && battle.CurrentEntityID == heroEntity.ID && CommandShown() && Inner() >= cost, 600));
                    continue;
                }
                Assert.True(battle.mGrid.TryGetCell(foeEntity.GridPos, out BattleGridCell foeCell));
                Assert.True(battle.mGrid.TryGetCell(heroEntity.GridPos, out BattleGridCell heroCell));
                // The grid marks the cells the hero can reach; a click on one beside the foe (his back or side first) walks there.
                var beside = foeCell.Neighbors.Select(id => battle.mGrid.TryGetCell(id, out var c) ? c : null)
                    .Where(c => c != null && c.mState == BattleGridCellState.Reachable).OrderByDescending(Stab).FirstOrDefault();
                if (turn == 1 || !foeCell.Neighbors.Contains(heroCell.ID) || beside != null && Stab(beside) > Stab(heroCell))
                {
                    Assert.NotNull(beside);
                    Mouse(beside, "OnMouseDown");
                    Assert.Equal(beside.AxialPos, heroEntity.CurrentAction.ActionPoint);
                    Assert.True(Engine.RunUntil(() => battle.GetEntityViewByID(heroEntity.ID).IsCurrentState<BattleEntityStateCommandAction>() && CommandShown(), 600));
                }

                // The active move's slot asks for a target; the foe's cell is in its cast range (where the
                // pointer still rests from a strike before, the cast area shows at once) and a click there casts it.
                Assert.True(Engine.Click(panel.MoveItemList.GetItem(0).gameObject));
                Assert.True(Engine.RunUntil(() => battle.IsCurrentState<BattleStateCommandScope>() && !battle.IsChangingState(), 10));
                Assert.Equal(BattleGrid.SelectedCellId == foeCell.ID ? BattleGridCellState.InCastArea : BattleGridCellState.InCastScope, foeCell.mState);
                Mouse(foeCell, "OnMouseEnter");
                Assert.Equal(BattleGridCellState.InCastArea, foeCell.mState);
                int inner = Inner();
                Mouse(foeCell, "OnMouseDown");
                Assert.Equal("changquan", heroEntity.CurrentAction.AtkMartialInfo.ID);
                Assert.True(Engine.RunUntil(() => battle.GetEntityViewByID(heroEntity.ID).IsCurrentState<BattleEntityStateAction>(), 600));
                Assert.Equal(inner - cost, Inner()); // the cast spends 冲拳's cost of his 内力
                Assert.True(Engine.RunUntil(() => battle.IsCurrentState<BattleStateOver>()
                    || battle.IsCurrentState<BattleStateCommandMove>() && battle.CurrentEntityID == heroEntity.ID && CommandShown(), 600));
            }
            // the battle's record opens a 冲拳's lines with its attack line, which names the attacker
            var lines = Lines();
            // a crit's line tells its 暴击伤害 (150%, a cruel fighter's 170%), and the blow harms more than a plain one
            int Harm(string l) => int.Parse(System.Text.RegularExpressions.Regex.Match(l, @"受外功伤害<color=#\w+>(\d+)<").Groups[1].Value);
            string crit = Blows(true)[0];
            Assert.Contains($"\n暴击！伤害提升至{((ChrNature)hero.Nature == ChrNature.Cruel ? 170 : 150)}%。", crit);
            Assert.True(Harm(crit) > Blows(false).Max(Harm), crit);
            Assert.Contains(lines, l => l.StartsWith($"{hero.GetName()}一拳打向{foe.GetName()}的"));
            // the numbers float up over the fighters in their value's colour, white as its code
            Assert.Contains(panel.GetComponentsInChildren<TMPro.TextMeshProUGUI>(true), t => t.name == "Numeric" && t.text.StartsWith("-") && t.color == Color.white);
            // its fold toggle hides the record: its lines go see-through (they stood beside it), and a second click shows them again
            var fold = panel.Container["FoldToggle"].transform.gameObject;
            Assert.True(Engine.Click(fold));
            Assert.Contains(panel.RecordItemList.GetItem(0).GetComponentsInParent<CanvasGroup>(true), g => g.alpha == 0 && !g.blocksRaycasts);
            Assert.True(Engine.Click(fold));
            Assert.Empty(BootedGame.Errors(Engine.GetLog()));
        }
        finally
        {
            EventDispatcher.RemoveListener(Events.EventType.Battle_AddFloatingValue, onValue);
            // As loading a save leaves a running battle.
            battle.ForceToExit();
            battle.mAutoBattle = auto;
            Time.timeScale = timeScale;
            if (fist != null) hero.EquipMartialSkill(3, fist); else hero.EquipMartials.Remove(3);
            if (weapon != null) hero.EquipItem(weapon, ItemStorageType.Vault);
        }
    }

    [Fact]
    public void TheFormationSettingMovesTheLeaderToAnotherCellOfTheFrontBeforeTheFight()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        BattleManager battle = BattleManager.Instance;
        Character leader = CharacterModel.Instance.GetLeader();
        var layout = BattleModel.Instance.mUserData.TravelerPosList;
        var saved = new List<Vector2Int>(layout);
        try
        {
            Spar();
            var prepare = BootedGame.Panel<PanelBattlePrepare>();
            Engine.ClearLog();
            Assert.True(Engine.Click(NewGameSetup.ButtonNamed(prepare, "FormationBtn").gameObject));
            var formation = BootedGame.Panel<PanelFormationSetting>();
            Assert.NotNull(formation);
            // One cell item per grid cell; the player's side (the mirrored front) takes clicks.
            var cellIDs = battle.mGrid.CellDict.Keys.ToList();
            GameObject CellUI(Vector2Int pos) => formation.CellList.GetItem(cellIDs.IndexOf(battle.mGrid.GetCellID(pos))).gameObject;
            Vector2Int from = layout[0];
            Vector2Int to = battle.mEntityDoublePosList.Select(d => battle.mGrid.DoubledCoord2Axial(new Vector2Int(-d.x, d.y))).First(p => !layout.Contains(p));
            // The leader's cell, then a free one: the leader's place moves there.
            Assert.True(Engine.Click(CellUI(from)));
            Assert.True(Engine.Click(CellUI(to)));
            Assert.Equal(to, layout[0]);
            Assert.True(Engine.Click(NewGameSetup.ButtonNamed(formation, "ConfirmBtn").gameObject));
            Assert.Null(BootedGame.Panel<PanelFormationSetting>());

            Assert.True(Engine.Click(NewGameSetup.ButtonNamed(prepare, "PrepareDoneBtn").gameObject));
            Assert.True(Engine.RunUntil(() => battle.GetEntityByChrID(leader.ID) != null, 300));
            Assert.Equal(to, battle.GetEntityByChrID(leader.ID).GridPos);
            Assert.True(battle.mGrid.TryGetCell(to, out var cell));
            Assert.Equal(battle.GetEntityByChrID(leader.ID).ID, cell.EntityId);
            Assert.Empty(BootedGame.Errors(Engine.GetLog()));
        }
        finally
        {
            battle.ForceToExit();
            layout.Clear();
            layout.AddRange(saved);
        }
    }
}

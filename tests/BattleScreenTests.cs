using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The screens that open only inside a battle, opened where the battle panel and its grid open them
/// during the player's command turn: the move tooltip (a move slot's hover), the weapon picker (the
/// change-weapon action) and the terrain effect tooltip (a cell's hover).
/// </summary>
[Collection("Game")]
public class BattleScreenTests
{
    public BattleScreenTests(BootedGame game) { }

    [Fact]
    public void TheMoveTooltipWeaponPickerAndTerrainTooltipOpenOnThePlayersTurn()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        BattleManager battle = BattleManager.Instance;
        Character hero = CharacterModel.Instance.GetLeader();
        hero.EquipMartials.TryGetValue(3, out string fist);
        ItemData weapon = null;
        bool auto = battle.mAutoBattle;
        float timeScale = Time.timeScale;
        Time.timeScale = 1f;
        TerrainEffectTemplate template = null;
        try
        {
            // The leader fights bare-handed with the fist art that has an active move, against a disciple
            // at home asked for a spar on his detail.
            weapon = BattleTests.TakeUpChangquan(hero);
            BattleTests.Spar();
            var prepare = BootedGame.Panel<PanelBattlePrepare>();
            prepare.GetComponentsInChildren<Toggle>(true).First(t => t.gameObject.name == "Toggle").isOn = false;
            Assert.True(Engine.Click(NewGameSetup.ButtonNamed(prepare, "PrepareDoneBtn").gameObject));
            BattleEntity heroEntity = null;
            Assert.True(Engine.RunUntil(() => (heroEntity = battle.GetEntityByChrID(hero.ID)) != null
                && battle.CurrentEntityID == heroEntity.ID && battle.GetEntityViewByID(heroEntity.ID).IsCurrentState<BattleEntityStateCommandMove>()
                && BootedGame.Panel<PanelBattle>().MoveItemList.Count > 0, 3000));
            var panel = BootedGame.Panel<PanelBattle>();
            Assert.Equal(new[] { new KeyValuePair<string, int>("changquan", 0) }, heroEntity.EquipedActiveMovesList);
            Engine.ClearLog();

            // Hovering the first move slot shows the move's tooltip; leaving it closes the tooltip.
            var tooltip = panel.MoveItemList.GetItem(0).GetComponent<ToolTip>();
            tooltip.OnPointerEnter(new PointerEventData(EventSystem.current));
            Engine.RunFrames(2);
            Assert.NotNull(BootedGame.Panel<PanelMovesInfo>());
            Assert.Equal("冲拳", BootedGame.Panel<PanelMovesInfo>().MoveNameText.text);
            // whom and what it strikes: a foe, one cell (the battle data's team filter and area words were empty)
            var move = BootedGame.Panel<PanelMovesInfo>();
            Assert.Equal(("敌方", "单体", "1"), (move.TargetText.text, move.AreaText.text, move.DistanceText.text));
            tooltip.OnPointerExit(new PointerEventData(EventSystem.current));
            Assert.Null(BootedGame.Panel<PanelMovesInfo>());
            // The attack by the hot key its button shows (A) asks for a target (the key did nothing); a right click steps back.
            Engine.TapKey(KeyCode.A);
            Assert.True(Engine.RunUntil(() => battle.IsCurrentState<BattleStateCommandScope>(), 10));
            Engine.TapMouseButton(1);
            Assert.True(Engine.RunUntil(() => battle.IsCurrentState<BattleStateCommandMove>() && !battle.IsChangingState(), 10));
            // He rests (S): on the foe's turn his command bar is put away, his moves with it (they stayed to be clicked).
            Engine.TapKey(KeyCode.S);
            Assert.True(Engine.RunUntil(() => battle.CurrentEntityID != heroEntity.ID, 600));
            Assert.False(Engine.Click(panel.MoveItemList.GetItem(0).gameObject));
            Assert.True(Engine.RunUntil(() => battle.CurrentEntityID == heroEntity.ID && panel.Container["CommandRoot"].Active, 3000));

            // The change-weapon action (after rest; a compete has no halt, escape or surrender),
            // by the hot key its button shows, opens the picker, which holds the battle while open.
            Assert.Equal("W", panel.Container[panel.CommonActionList.GetItem(1)]["Key"].TextMeshProUGUI.text);
            Engine.TapKey(KeyCode.W);
            Engine.RunFrames(1);
            var weapons = BootedGame.Panel<PanelSelectWeaponInBattle>();
            Assert.NotNull(weapons);
            // its filter holds the weapon types only (the unworn type 0 stood there named 服饰)
            Assert.Equal("全部 手套 剑 刀 长兵", string.Join(" ", Enumerable.Range(0, weapons.EquipTypeToggleList.Count).Select(i => weapons.Container[weapons.EquipTypeToggleList.GetItem(i)]["Name"].TextMeshProUGUI.text)));
            Assert.Equal(0f, Time.timeScale);
            Engine.RunFrames(2);
            // the auto key does nothing while it is open
            bool autoOn = battle.mAutoBattle;
            Engine.TapKey(KeyCode.F);
            Engine.RunFrames(1);
            Assert.Equal(autoOn, battle.mAutoBattle);
            // it shows (its fade runs on real time, the battle held) and Escape closes it
            Assert.True(Engine.RunUntil(() => weapons.Container.CanvasGroup.alpha == 1f, 60));
            Engine.TapKey(KeyCode.Escape);
            Engine.RunFrames(1);
            Assert.Null(BootedGame.Panel<PanelSelectWeaponInBattle>());
            Assert.Equal(1f, Time.timeScale);

            // A terrain effect laid on the hero's cell (as the AddTerrainEffect trigger function
            // does, with a template made as the terrain effect editor makes one) shows its tooltip
            // while the pointer is over the cell.
            template = BattleModel.Instance.AddTerrainEffectTemplate(0UL);
            Assert.True(battle.mGrid.TryGetCell(heroEntity.GridPos, out BattleGridCell cell));
            battle.CreateTerrainEffectInCell(heroEntity, cell.ID, template.ID, 2);
            BattleTests.Mouse(cell, "OnMouseEnter");
            Engine.RunFrames(2);
            Assert.NotNull(BootedGame.Panel<PanelTerrainEffectTooltip>());
            BattleTests.Mouse(cell, "OnMouseExit");
            Assert.Null(BootedGame.Panel<PanelTerrainEffectTooltip>());

            // Picked in the picker, the weapon put away before the fight is taken up: the battle's record tells it.
            int lines = panel.RecordItemList.Count;
            Engine.TapKey(KeyCode.W);
            Engine.RunFrames(2);
            Assert.True(Engine.Click(BootedGame.Panel<PanelSelectWeaponInBattle>().OptionalEquipmentItemList.GetItem(0).Find("button").gameObject));
            Assert.True(Engine.RunUntil(() => panel.RecordItemList.Count > lines, 600));
            Assert.Equal(hero.GetName() + "改用" + weapon.GetName() + "。", panel.RecordItemList.GetItem(panel.RecordItemList.Count - 1).GetComponent<TMPro.TextMeshProUGUI>().text);
            Assert.Empty(BootedGame.Errors(Engine.GetLog()));
        }
        finally
        {
            // As loading a save leaves a running battle.
            battle.ForceToExit();
            battle.mAutoBattle = auto;
            Time.timeScale = timeScale;
            if (template != null) BattleModel.Instance.RemoveTerrainEffectTemplate(template.ID);
            if (fist != null) hero.EquipMartialSkill(3, fist); else hero.EquipMartials.Remove(3);
            if (weapon != null) hero.EquipItem(weapon, ItemStorageType.Vault);
        }
    }
}

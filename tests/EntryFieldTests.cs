using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>Fields of the game data's entries that the jobs read, played as a player plays them.</summary>
[Collection("Game")]
public class EntryFieldTests
{
    public EntryFieldTests(BootedGame game) { }

    /// <summary>On the open default-travel-items screen, the vault item's row is set to the amount in the amount box.</summary>
    static void SetDefaultTravelItem(string infoID, int amount)
    {
        var panel = BootedGame.Panel<PanelDefaultTravelItems>();
        Engine.RunFrames(2); // its lists lay out their rows
        var vault = (DynamicItemList)typeof(PanelDefaultTravelItems).GetField("m_InventoryList", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(panel);
        string name = ItemModel.Instance.GetTempData(infoID, 1).GetName();
        var row = Enumerable.Range(0, vault.Count).Select(vault.GetItemInList)
            .First(t => t.gameObject.activeSelf && t.Find("Name").GetComponent<TMPro.TextMeshProUGUI>().text == name);
        Assert.True(Engine.Click(row.Find("button").gameObject));
        var box = BootedGame.Panel<PanelInputAmount>();
        box.InputField.text = amount.ToString();
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(box, "ConfirmBtn").gameObject));
        Assert.Equal(amount, ItemModel.Instance.GetDefaultTravelItemAmount(infoID));
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(panel, "CloseBtn").gameObject));
    }

    [Fact]
    public void TheTravelPreparationPacksTheCureSetAsADefaultTravelItem()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        ShopTests.Buy(("salve", 1)); // a cure, from the island's shopkeeper
        var backpack = ItemModel.Instance.Inventory[InventoryType.Backpack];
        int packed = backpack.GetItemAmount("salve");
        Engine.ClearLog();
        // the travel preparation's item setting lists the vault's cures and dishes; one salve is set, and packed
        WorldDataTests.TravelTo("xuanyuandao", "轩", prepared: prepare =>
        {
            Assert.True(Engine.Click(NewGameSetup.ButtonNamed(prepare, "SettingBtn").gameObject));
            SetDefaultTravelItem("salve", 1);
            // its default items' tab lists the salve; back on its backpack tab, that row stays in its own tab
            Assert.True(Engine.Click(prepare.transform.Find("DefaultItemToggle").gameObject));
            Engine.RunFrames(2);
            Assert.True(Engine.Click(prepare.transform.Find("BackpackToggle").gameObject));
            var defaults = (DynamicItemList)typeof(PanelTravelPrepare).GetField("m_DefaultItemList", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(prepare);
            string salve = ItemModel.Instance.GetTempData("salve", 1).GetName();
            Assert.Contains(Enumerable.Range(0, defaults.Count).Select(defaults.GetItemInList), t => t.gameObject.activeSelf && !t.gameObject.activeInHierarchy
                && t.Find("Name").GetComponent<TMPro.TextMeshProUGUI>().text == salve);
        });
        Assert.Equal(packed + 1, backpack.GetItemAmount("salve"));
        // home again (the salve back in the vault), the setting is cleared on its screen, so that later trips pack nothing
        WorldDataTests.RideHome();
        UIManager.Instance.OpenUnique(PanelEnum.DefaultTravelItems, 0, 100);
        SetDefaultTravelItem("salve", 0);
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
    }

    [Fact]
    public void ASingleTargetMoveIsNowAndThenChasedByAnotherBlow()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        Character hero = CharacterModel.Instance.GetLeader();
        hero.EquipMartials.TryGetValue(3, out string fist);
        ItemData weapon = null;
        int chases = 0;
        System.Action<int, string> onBeside = (id, text) => chases += text.Contains("追击") ? 1 : 0;
        EventDispatcher.AddListener("Battle.ShowBesideFloatingText", onBeside);
        try
        {
            // the leader, bare-handed with the fist art's active move, spars with a disciple on auto: his single-target
            // move is now and then followed by a chase blow (the fist's chase chance)
            weapon = BattleTests.TakeUpChangquan(hero);
            BattleTests.Spar();
            Engine.ClearLog();
            Assert.True(QuestTests.FightOut());
            Assert.True(chases > 0);
            Assert.Empty(BootedGame.Errors(Engine.GetLog()));
        }
        finally
        {
            EventDispatcher.RemoveListener("Battle.ShowBesideFloatingText", onBeside);
            BattleManager.Instance.ForceToExit();
            if (fist != null) hero.EquipMartialSkill(3, fist); else hero.EquipMartials.Remove(3);
            if (weapon != null) hero.EquipItem(weapon, ItemStorageType.Vault);
        }
    }
}

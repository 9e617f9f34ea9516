using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>The smithy's screens (forge, enchase, mixed forge; its repair is in CraftTests) and Badao's reforge.</summary>
[Collection("Game")]
public class SmithyTests
{
    public SmithyTests(BootedGame game) { }

    const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

    /// <summary>The smithy, built in home region 23 when there is none yet, and its screen opened.</summary>
    static PanelBase OpenSmithy()
    {
        BuildingTests.School();
        BuildingTests.OpenBuilding(CraftTests.Room(BuildingType.Smithy, "23").ID);
        var smithy = BootedGame.Panel<PanelSmithy>();
        Tab(smithy, "锻造");
        return smithy;
    }

    /// <summary>The building screen's tab of the given name is picked.</summary>
    internal static UnityEngine.UI.Toggle Tab(PanelBase room, string name)
    {
        var tab = room.GetComponentsInChildren<UnityEngine.UI.Toggle>().First(t => t.GetComponentInChildren<TMPro.TextMeshProUGUI>()?.text == name);
        tab.isOn = true;
        Engine.RunFrames(1);
        return tab;
    }

    /// <summary>A new piece of equipment of the given quality, put in the vault or backpack (a give: no seller on the island
    /// has swords, and a forge's quality is a roll).</summary>
    static ItemData NewIn(InventoryType inventory, string infoID, int quality)
    {
        var list = ItemModel.Instance.Inventory[inventory].GetInventoryList((int)ItemType.Equipment);
        var before = list.ToList();
        ItemModel.Instance.Inventory.AddItem(inventory, infoID, 1, quality);
        return ItemModel.Instance.GetItemDataByID(list.Except(before).Single());
    }

    [Fact]
    public void TheSmithyForgesASword()
    {
        ShopTests.Buy(("coal", 2), ("hanjing", 1)); // fuel for two runs, and a cold crystal for a better roll
        MartialTests.ResearchBasic(); // the research that unlocks the sword's recipe
        var smithy = OpenSmithy();
        var vault = ItemModel.Instance.Inventory[InventoryType.Vault];
        ItemModel.Instance.Inventory.AddItem(InventoryType.Vault, "iron_ore", 2); // a give: the island sells no ore (the stope mines it)
        int ore = vault.GetItemAmount("iron_ore"), coal = vault.GetItemAmount("coal"), hanjing = vault.GetItemAmount("hanjing");
        int chrID = CharacterModel.Instance.GetPlayerChrIDList().First(id => id != CharacterModel.Instance.GetLeader().ID);
        var smith = CharacterModel.Instance.GetChrByID(chrID);
        // a rested smith: time runs until its stamina is full (it sleeps when spent, and wakes rested)
        Assert.True(BuildingTests.RunTime(() => smith.GetCurrentValue(CharacterPropertyType.Stamina) == smith.GetMaxValue(CharacterPropertyType.Stamina), 300));
        Engine.ClearLog();
        Tab(smithy, "信息"); // the forge's buttons stand in the 锻造 tab, not over the smithy's 信息
        Assert.False(NewGameSetup.ButtonNamed(smithy, "ForgeBtn").gameObject.activeInHierarchy);
        Tab(smithy, "锻造");
        // the smithy's forge button opens the forge; a smith is picked, then the recipe
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(smithy, "ForgeBtn").gameObject));
        var forge = BootedGame.Panel<PanelForge>();
        // its naming form waits for a made weapon (it stood open, so the cancel key did nothing and the confirm key threw)
        Assert.False(NewGameSetup.ButtonNamed(forge, "FinishEditBtn").gameObject.activeInHierarchy);
        Assert.False(forge.QuickForgeQualityText.gameObject.activeInHierarchy); // no run to repeat yet (无 stood on the forge)
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(forge, "DispatchChrBtn").gameObject));
        BuildingTests.SelectCharacter(chrID);
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(forge, "ProductBtn").gameObject));
        JoinsTests.PickRecipe("r_iron_sword");
        Assert.True(Engine.Click(forge.HanjingToggle.gameObject)); // the cold crystal is used when the weapon is made
        // one coal in the furnace, light the fire, and hammer each of the three parts until it is done
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(forge, "AddCoal").gameObject));
        var amount = BootedGame.Panel<PanelEditAmount>();
        amount.InputField.text = "1";
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(amount, "ConfirmBtn").gameObject));
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(forge, "Fire").gameObject));
        Assert.Equal(ore - 1, vault.GetItemAmount("iron_ore"));
        Assert.Equal(coal - 1, vault.GetItemAmount("coal"));
        var data = SmithyModel.Instance.SmithyData;
        foreach (var (part, i) in new[] { ("ForgeTop", 0), ("ForgeMiddle", 1), ("ForgeBottom", 2) })
            for (int n = 0; n < 10 && data.PartValues[i] < data.PerfectForgeValue * 0.8f; n++)
            {
                Assert.True(Engine.Click(NewGameSetup.ButtonNamed(forge, part).gameObject));
                Assert.True(Engine.RunUntil(() => !forge.Container["OperationMask"].Active, 300, 0));
            }
        Assert.True(data.Fired);
        // Done asks to confirm; yes makes the weapon, which is named and goes to the vault
        int swords = vault.GetItemAmount("iron_sword");
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(forge, "Done").gameObject));
        BuildingTests.AnswerYes();
        var sword = ItemModel.Instance.GetItemDataByID(data.WeaponID);
        Assert.Equal("iron_sword", sword?.InfoID);
        forge.Container["WeaponNameInputField"].InputField.text = "青锋";
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(forge, "FinishEditBtn").gameObject));
        Assert.Equal(swords + 1, vault.GetItemAmount("iron_sword"));
        Assert.Equal(hanjing - 1, vault.GetItemAmount("hanjing"));
        Assert.True(Engine.Click(forge.HanjingToggle.gameObject)); // and off again
        Assert.Contains("青锋", sword.GetName());
        // the run is the smith's template for this recipe: Quick Forge repeats it for its coal and stamina
        Assert.True(SmithyModel.Instance.TryGetForgedTemplate(chrID, "r_iron_sword", out var template));
        (ore, coal) = (vault.GetItemAmount("iron_ore"), vault.GetItemAmount("coal"));
        int stamina = smith.GetCurrentValue(CharacterPropertyType.Stamina);
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(forge, "QuickForge").gameObject));
        Assert.True(Engine.RunUntil(() => data.IsQuickForge, 300, 0)); // its messages play, then the weapon is made
        Assert.Equal((ore - 1, coal - template.CoalCount, stamina - template.Stamina), (vault.GetItemAmount("iron_ore"), vault.GetItemAmount("coal"), smith.GetCurrentValue(CharacterPropertyType.Stamina)));
        Assert.NotEqual(sword.ID, data.WeaponID);
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(forge, "FinishEditBtn").gameObject));
        Assert.Equal(swords + 2, vault.GetItemAmount("iron_sword"));
        UIManager.Instance.Close(forge);
        UIManager.Instance.Close(smithy);
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
    }

    /// <summary>In the disciple's equipment tab, a click on the weapon's slot takes his weapon off into the vault, and the
    /// weapon toggle's row of the vault's given weapon puts that on.</summary>
    /// <summary>The equipment tab's toggle of the item's gear type lists it; the list is scrolled to its row.</summary>
    internal static Transform GearRow(CharacterUIEquipPanel equip, ItemData item)
    {
        var types = ItemModel.Instance.mGameData.equipmentTypeInfos.OrderBy(t => t.SortID).Select(t => t.ID).ToList();
        ItemModel.Instance.TryGetItemInfo(item.InfoID, out var info);
        Assert.True(Engine.Click(equip.EquipTypeToggleList.GetItem(1 + types.IndexOf(info.GetEquipType())).gameObject));
        Engine.RunFrames(2); // the list lays out its rows
        var list = equip.OptionalEquipmentItemList;
        list.LookatByIdx(Enumerable.Range(0, list.DataCount).First(i => list.TryGetData(i, out ItemData d) && d.ID == item.ID)); // scrolled to its row
        Engine.RunFrames(1);
        return Enumerable.Range(0, list.DataCount).Select(list.GetItem).First(t => t != null && list.TryGetData(t, out ItemData d) && d.ID == item.ID);
    }

    static void Wield(int chrID, ItemData weapon)
    {
        var detail = SchoolLifeTests.Detail(chrID, 4);
        var equip = detail.GetComponentInChildren<CharacterUIEquipPanel>();
        Assert.True(Engine.Click(GearRow(equip, weapon).Find("button").gameObject));
        Assert.True(Engine.Click(equip.EquipTypeToggleList.GetItem(0).gameObject)); // all gear listed again
        UIManager.Instance.Close(detail);
    }

    [Fact]
    public void TheSmithySetsAGemInASwordAndResetsItForRefinedIron()
    {
        ShopTests.Buy(("jingtie", 1), ("jade", 1)); // the gem from the island's shopkeeper
        BuildingTests.School();
        var vault = ItemModel.Instance.Inventory[InventoryType.Vault];
        var sword = NewIn(InventoryType.Vault, "iron_sword", 2); // a quality-2 sword has two holes
        int jade = vault.GetItemAmount("jade"), iron = vault.GetItemAmount("jingtie");
        // a disciple in school puts this one on in place of his own sword, which goes to the vault
        int chrID = SchoolLifeTests.Disciple();
        var chr = CharacterModel.Instance.GetChrByID(chrID);
        Assert.True(chr.TryGetEquipItem((int)EquipmentPosition.Weapon, out var worn));
        Engine.ClearLog();
        Wield(chrID, sword);
        Assert.True(chr.TryGetEquipItem((int)EquipmentPosition.Weapon, out var wielded) && wielded.ID == sword.ID);
        Assert.Contains(worn.ID, vault.GetInventoryList((int)ItemType.Equipment));
        int genGu = chr.GetCurrentValue(CharacterPropertyType.GenGu);
        var smithy = OpenSmithy();
        // the socket button opens the enchase screen; the sword's row is picked
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(smithy, "SocketBtn").gameObject));
        var enchase = BootedGame.Panel<PanelEnchase>();
        var row = Enumerable.Range(0, enchase.EquipItemList.Count).Select(i => enchase.EquipItemList.GetItemInList(i))
            .First(t => enchase.EquipItemList.TryGetIntUIData(t.GetInstanceID(), out int id) && id == sword.ID);
        Assert.True(Engine.Click(enchase.Container[row]["button"].transform.gameObject));
        // the first hole's button lists the vault's gems; the jade is picked and Enchase sets it
        var hole = enchase.Container[enchase.HoleItemList.GetItem(0)];
        Assert.True(Engine.Click(hole["ItemBtn"].transform.gameObject));
        var gems = BootedGame.Panel<PanelSelectGem>();
        var gemRow = Enumerable.Range(0, gems.SelectableList.Count).Select(i => gems.SelectableList.GetItemInList(i))
            .First(t => gems.SelectableList.TryGetIntUIData(t.GetInstanceID(), out int id) && ItemModel.Instance.GetItemDataByID(id).InfoID == "jade");
        Assert.True(Engine.Click(gemRow.gameObject));
        Assert.Null(BootedGame.Panel<PanelSelectGem>());
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(enchase, "EnchaseBtn").gameObject));
        Assert.Equal(new[] { "jade" }, sword.EnchaseList);
        Assert.Equal(jade - 1, vault.GetItemAmount("jade"));
        // the jade raises the wearer's root bone, and the sword's tip names the gem and its bonus
        Assert.Equal(genGu + 3, chr.GetCurrentValue(CharacterPropertyType.GenGu));
        var tooltip = row.GetComponent<ToolTip>();
        tooltip.OnPointerEnter(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
        Engine.RunFrames(2);
        var tip = BootedGame.Panel<PanelItemDetail>().GetComponentInChildren<ItemDetailUI>();
        Assert.Equal(new[] { "<color=#FFFF00>★</color>玉石", "<indent=1em><color=#A8E283>根骨 +3</color></indent>\n" },
            tip.OreRoot.GetComponentsInChildren<TMPro.TMP_Text>().Select(t => t.text));
        tooltip.OnPointerExit(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
        // Reset costs refined iron (one gem on a grade-0 sword: one); yes clears the holes, and the wearer loses the bonus
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(enchase, "ResetBtn").gameObject));
        BuildingTests.AnswerYes();
        Assert.Empty(sword.EnchaseList);
        Assert.Equal(iron - 1, vault.GetItemAmount("jingtie"));
        Assert.Equal(genGu, chr.GetCurrentValue(CharacterPropertyType.GenGu));
        UIManager.Instance.Close(enchase);
        UIManager.Instance.Close(smithy);
        Wield(chrID, worn); // and puts his own sword back on
        Assert.True(chr.TryGetEquipItem((int)EquipmentPosition.Weapon, out wielded) && wielded.ID == worn.ID);
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
    }

    [Fact]
    public void MixedForgeGivesABladeTheBonusOfAnotherThatIsUsedUp()
    {
        BuildingTests.School();
        TradeAndTripTests.ResearchHighSmithy();
        var vault = ItemModel.Instance.Inventory[InventoryType.Vault];
        var blades = vault.GetInventoryList((int)ItemType.Equipment).ToList();
        ShopTests.Buy(("jingtie", 1), ("steel_blade", 1)); // the blades from the island's shopkeeper, one a trip (a row each)
        ShopTests.Buy(("steel_blade", 1));
        var smithy = OpenSmithy();
        var bought = vault.GetInventoryList((int)ItemType.Equipment).Except(blades).Select(ItemModel.Instance.GetItemDataByID).ToArray();
        var (main, donor) = (bought[0], bought[1]);
        int iron = vault.GetItemAmount("jingtie");
        var bonus = donor.RandomPropertyList[0];
        Engine.ClearLog();
        // the research unlocks the mixed forge button; the blades' type is picked and the main blade chosen
        Assert.True(NewGameSetup.ButtonNamed(smithy, "MixedForgeBtn").interactable);
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(smithy, "MixedForgeBtn").gameObject));
        var mixed = BootedGame.Panel<PanelMixedForge>();
        int type = ItemModel.Instance.mGameData.equipmentTypeInfos.Where(t => t.equipPos != 4 && t.equipPos != 1)
            .OrderBy(t => t.SortID).ToList().FindIndex(t => t.ID == 3); // a blade's equipment type
        var typeToggles = (ItemList)typeof(PanelMixedForge).GetField("m_MainEquipTypeToggles", Private).GetValue(mixed);
        mixed.Container[typeToggles.GetItem(type)].Toggle.isOn = true;
        Engine.RunFrames(2);
        Assert.True(Engine.Click(Row(mixed, "m_MainEquipList", main)));
        // the donor list opens; its blade type is picked, the other blade chosen, and its first bonus is offered
        typeToggles = (ItemList)typeof(PanelMixedForge).GetField("m_SecondEquipTypeToggles", Private).GetValue(mixed);
        mixed.Container[typeToggles.GetItem(type)].Toggle.isOn = true;
        Engine.RunFrames(2);
        Assert.True(Engine.Click(Row(mixed, "m_SecondEquipList", donor)));
        Assert.True(NewGameSetup.ButtonNamed(mixed, "ConfirmBtn").interactable);
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(mixed, "ConfirmBtn").gameObject));
        BuildingTests.AnswerYes();
        Assert.Same(bonus, main.RandomPropertyList[0]);
        Assert.True(main.TryGetCustomIntValue(ItemIntValueType.SpecialForgeFlag, out int flag) && flag == 1);
        Assert.Null(ItemModel.Instance.GetItemDataByID(donor.ID)); // the donor is used up
        Assert.Equal(iron - 1, vault.GetItemAmount("jingtie")); // grade 1 x SpecialForgeCost 1
        UIManager.Instance.Close(mixed);
        UIManager.Instance.Close(smithy);
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
    }

    [Fact]
    public void BadaosSmithReforgesABonusOfABackpackBladeForFavor()
    {
        BuildingTests.School();
        var alliance = AllianceModel.Instance.GetAllianceData("18");
        int favor = alliance.OwnFavor;
        // 霸刀 is a family: the vase it wants, given at the main hall, raises its relation and twice that its favor
        ShopTests.Buy(("vase", 1), ("steel_blade", 1)); // from the island's shopkeeper
        TradeAndTripTests.CloseHall(TradeAndTripTests.GiveAVase("18"));
        Assert.True(alliance.OwnFavor >= favor + 30);
        favor = alliance.OwnFavor;
        var backpack = ItemModel.Instance.Inventory[InventoryType.Backpack].GetInventoryList((int)ItemType.Equipment);
        var packed = backpack.ToList();
        ItemTests.Pack("steel_blade"); // the bought blade goes along in the backpack
        var blade = ItemModel.Instance.GetItemDataByID(backpack.Except(packed).Single());
        var old = blade.RandomPropertyList[0];
        var smith = MapEntityModel.Instance.GetEntityData("badao_smith");
        WorldDataTests.GoTo(smith); // Badao's smith, at the island's smithy
        Engine.ClearLog();
        // the player asks the smith for the reforge (his detail's entry); below 500 relation (a good friend) he refuses,
        // naming his alliance
        WorldDataTests.InteractSpecial(smith, "badao_reforge");
        Assert.Null(BootedGame.Panel<PanelReforge>());
        Assert.Equal(smith.GetName() + "说：贵派与" + AllianceModel.Instance.GetAllianceInfo("18").GetName() + "交情尚浅，此事恕难从命。", CharacterInteractionTests.Records().Last());
        // set by hand, as no short play reaches it: a school starts every relation at 0, and 500 is some thirty vases,
        // a dozen of 霸刀's wants three to five days apart (no quest of the data raises a relation)
        Assert.True(SchoolModel.Instance.TryGetAllianceRelation("18", out var relation));
        SchoolModel.Instance.ChangeAllianceRelationValue("18", 500 - relation.RelationValue, ValueAlterMode.Increase, MsgShowType.None, false);
        // at 500 the screen lists the blade of the leader's backpack
        WorldDataTests.InteractSpecial(smith, "badao_reforge");
        var reforge = BootedGame.Panel<PanelReforge>();
        Assert.NotNull(reforge);
        var rows = (Dictionary<int, int>)typeof(PanelReforge).GetField("UIItemIDMap", Private).GetValue(reforge);
        var row = Enumerable.Range(0, reforge.EquipItemList.Count).Select(i => reforge.EquipItemList.GetItem(i)).First(t => rows[t.GetInstanceID()] == blade.ID);
        reforge.Container[row].Toggle.isOn = true;
        Assert.All(Enumerable.Range(0, reforge.PropertyItemList.Count), i => Assert.NotEqual("·<indent=1em></indent>", // each bonus is told, a special one too
            reforge.Container[reforge.PropertyItemList.GetItem(i)]["InfoText"].TextMeshProUGUI.text));
        // the first bonus's button pays the favor (the table's first entry, 10) and rolls it anew
        Assert.True(Engine.Click(reforge.Container[reforge.PropertyItemList.GetItem(0)]["Button"].transform.gameObject));
        Assert.NotSame(old, blade.RandomPropertyList[0]);
        Assert.True(blade.TryGetCustomIntValue(ItemIntValueType.ReforgeCount, out int count) && count == 1);
        Assert.True(blade.TryGetCustomStringValue(ItemStringValueType.ReforgePropertyID, out string id) && id == blade.RandomPropertyList[0].ID);
        Assert.Equal(favor - 10, alliance.OwnFavor);
        Assert.True(Engine.RunUntil(() => reforge.BlocksRaycasts, 120)); // the bonus text fades out and in
        // the next reforge of the same bonus costs the table's second entry
        Assert.True(Engine.Click(reforge.Container[reforge.PropertyItemList.GetItem(0)]["Button"].transform.gameObject));
        Assert.Equal(favor - 30, alliance.OwnFavor);
        Assert.True(blade.TryGetCustomIntValue(ItemIntValueType.ReforgeCount, out count) && count == 2);
        Assert.True(Engine.RunUntil(() => reforge.BlocksRaycasts, 120));
        UIManager.Instance.Close(reforge);
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
        WorldDataTests.GoHome();
    }

    /// <summary>The "button" of the mixed forge list row that shows the item.</summary>
    static GameObject Row(PanelMixedForge panel, string list, ItemData item)
    {
        var rows = (DynamicItemList)typeof(PanelMixedForge).GetField(list, Private).GetValue(panel);
        var row = Enumerable.Range(0, rows.Count).Select(i => rows.GetItemInList(i))
            .First(t => rows.TryGetData(t, out ItemData d) && d == item);
        return panel.Container[row]["button"].transform.gameObject;
    }
}

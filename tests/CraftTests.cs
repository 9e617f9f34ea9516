using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The workshop rooms: each is built, given a product plan, worked by a disciple while time runs.</summary>
[Collection("Game")]
public class CraftTests
{
    public CraftTests(BootedGame game) { }


    /// <summary>The finished building of this type, built in the given region when there is none yet.</summary>
    public static BuildingData Room(BuildingType type, string regionID) =>
        BuildingModel.Instance.GetFinishedBuilding((int)type) ?? BuildingTests.Build((int)type, regionID);

    /// <summary>
    /// The produce room's screen, opened from the school list: a click on the recipe's row of its recipe tree plans it.
    /// The tree lists the collected recipes: the basic research's, or a bought scroll's.
    /// </summary>
    internal static void Plan(BuildingData room, string recipeID)
    {
        if (!RecipeModel.Instance.HasCollected(recipeID))
            MartialTests.ResearchBasic();
        BuildingTests.OpenBuilding(room.ID);
        var panel = Object.FindObjectsOfType<PanelProduce>(true).Select(p => p.GetComponentInParent<PanelBase>(true)).Single(p => p.isOpen);
        SmithyTests.Tab(panel, panel is PanelKitchen ? "烹饪" : "制作"); // the recipe tree stands in its cooking (making) tab
        JoinsTests.ClickRecipe(panel.GetComponentInChildren<PanelProduce>(), recipeID);
        UIManager.Instance.Close(panel);
    }

    /// <summary>
    /// A produce room (kitchen, tailor, handwork, workshop, dispensary): the room's plan list gets the
    /// recipe (Plan), the schedule sends a disciple to the room's work, and time runs
    /// until the product reaches the vault. Its material is in the vault: the new game's wood and rice, or bought.
    /// </summary>
    static void Produce(BuildingType type, string regionID, string recipeID)
    {
        BuildingTests.School();
        var room = Room(type, regionID);
        var recipe = RecipeModel.Instance.GetRecipeInfoByID(recipeID);
        var vault = ItemModel.Instance.Inventory[InventoryType.Vault];
        int material = vault.GetItemAmount(recipe.Materials[0].InfoID);
        int product = vault.GetItemAmount(recipe.ItemInfoID);
        Engine.ClearLog();
        var produce = ProduceModel.Instance.GetProduceData(room.ID);
        Assert.NotNull(produce);
        Plan(room, recipeID);
        Assert.Contains(produce.ProductList, p => p.RecipeID == recipeID);
        // the schedule sends a disciple to the room's work; the materials are taken when the work starts
        Assert.True(BuildingTests.RunTime(() => vault.GetItemAmount(recipe.Materials[0].InfoID) < material, 600));
        Assert.Equal(material - recipe.Materials[0].Amount, vault.GetItemAmount(recipe.Materials[0].InfoID));
        Assert.True(BuildingTests.RunTime(() => vault.GetItemAmount(recipe.ItemInfoID) > product, 3000));
        Assert.Equal(product + recipe.Amount, vault.GetItemAmount(recipe.ItemInfoID));
        Assert.Empty(BuildingTests.ErrorsFrom("Produce", "Recipe", "Building", type + "Model"));
    }

    [Fact]
    public void TheKitchenCooksADish() => Produce(BuildingType.Kitchen, "5", "r_rice_dish");

    [Fact]
    public void TheTailorRoomSewsARobeThatTheIslandsShopkeeperBuys()
    {
        if (!RecipeModel.Instance.HasCollected("r_robe"))
            JobGapsATests.CollectRobeRecipe();
        Produce(BuildingType.TailorRoom, "6", "r_robe");
        // the robe goes along in the backpack, and the island's shopkeeper buys it at his price for clothes: half its value
        ItemTests.Pack("robe");
        var keeper = ShopTheatreTests.GoTo("shopkeeper");
        WorldDataTests.Interact(keeper, GeneralInteractionType.Trade);
        var trade = BootedGame.Panel<PanelTrade>();
        int money = ItemModel.Instance.GetMoney();
        ShopTests.Pick(trade.BackpackList, "robe", 1);
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(trade, "ConfirmTradeBtn").gameObject));
        Assert.InRange(ItemModel.Instance.GetMoney() - money, 5, 10); // the robe's value is 10
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(trade, "CancelTradeBtn").gameObject));
        WorldDataTests.RideHome();
    }

    [Fact]
    public void TheHandworkRoomMakesAFan() => Produce(BuildingType.HandworkRoom, "7", "r_fan");

    [Fact]
    public void TheWorkshopProcessesPlanks() => Produce(BuildingType.Workshop, "8", "r_plank");

    [Fact]
    public void TheDispensaryMakesASalve()
    {
        BuildingTests.School();
        MartialTests.ResearchBasic(); // the research that unlocks the salve's recipe
        ShopTests.Buy(("herb", 1));
        Produce(BuildingType.Dispensary, "16", "r_salve");
    }

    [Fact]
    public void TheWineWorkshopBrewsFermentsAndBottles()
    {
        BuildingTests.School();
        MartialTests.ResearchBasic(); // the research that unlocks the wine recipe
        var room = Room(BuildingType.WineWorkshop, "18");
        var vault = ItemModel.Instance.Inventory[InventoryType.Vault]; // with the new game's rice
        int rice = vault.GetItemAmount("rice"), wine = vault.GetItemAmount("rice_wine");
        Engine.ClearLog();
        // a vat's button opens the wine recipes; picking one fills the vat, and the vat is set to brew again and again
        BuildingTests.OpenBuilding(room.ID);
        var panel = BootedGame.Panel<PanelWineWorkshop>();
        SmithyTests.Tab(panel, "介绍"); // the summary tab shows no vat list; the vats stand in the 酿酒 tab
        Assert.False(panel.mFieldList.gameObject.activeInHierarchy);
        SmithyTests.Tab(panel, "酿酒");
        var vat = WineWorkshopModel.Instance.mUserData.WorkshopData.FieldDataList[0];
        Assert.True(Engine.Click(panel.mFieldList.GetItem(0).gameObject));
        if (BootedGame.Panel<PanelPopupMenu>() is PanelPopupMenu menu) // a filled vat's menu offers to replace its wine
            Assert.True(Engine.Click(menu.mItemList.GetItem(0).gameObject));
        JoinsTests.PickRecipe("r_rice_wine");
        if (!vat.Cyclic)
            CyclicEntry(panel); // the vat menu's cyclic-brew entry
        Assert.True(vat.Cyclic);
        // a disciple whose schedule has only wine making on brews it, it ferments, and is bottled into the vault
        int chrID = CharacterModel.Instance.GetPlayerChrIDList().First(id => id != CharacterModel.Instance.GetLeader().ID);
        SocialTests.ScheduleOnly(chrID, DispatchType.MakeWine);
        Assert.True(BuildingTests.RunTime(() => vault.GetItemAmount("rice_wine") > wine, 3000));
        Assert.True(vault.GetItemAmount("rice") < rice); // each brew takes its rice
        // the wine's row in the inventory's food list, hovered, tells that it stills no hunger (it has no hunger effect, and diets leave it out)
        var inventory = UIManager.Instance.OpenUnique(PanelEnum.Inventory) as PanelInventory;
        Engine.RunFrames(1);
        inventory.mTogglesList.GetItem(1 + ItemModel.Instance.mGameData.SortedItemTypeList.IndexOf((int)ItemType.CookedFood)).GetComponent<UnityEngine.UI.Toggle>().isOn = true;
        Engine.RunFrames(1);
        var wineRow = inventory.InventoryItemList.m_trans_list.First(t => t.gameObject.activeSelf && t.GetComponentsInChildren<TMPro.TextMeshProUGUI>(true).Any(n => n.name == "Name" && n.text == "米酒"));
        wineRow.GetComponent<ToolTip>().OnPointerEnter(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
        Engine.RunFrames(2);
        var notes = BootedGame.Panel<PanelItemDetail>().GetComponentsInChildren<TMPro.TextMeshProUGUI>().Where(t => t.gameObject.activeInHierarchy).Select(t => t.text).ToArray();
        Assert.Contains("食用后不能充饥", notes);
        wineRow.GetComponent<ToolTip>().OnPointerExit(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
        UIManager.Instance.Close(inventory);
        CyclicEntry(panel); // brewed once again, as before
        Assert.False(vat.Cyclic);
        UIManager.Instance.Close(panel);
        Assert.Empty(BuildingTests.ErrorsFrom("Wine", "Recipe"));
        SocialTests.ScheduleAll(chrID);
    }

    /// <summary>The first vat's menu, and its entry that turns brewing again and again on or off.</summary>
    static void CyclicEntry(PanelWineWorkshop panel)
    {
        Assert.True(Engine.Click(panel.mFieldList.GetItem(0).gameObject));
        Assert.True(Engine.Click(BootedGame.Panel<PanelPopupMenu>().mItemList.GetItem(2).gameObject));
    }

    [Fact]
    public void TheSmithyRepairsAWornSword()
    {
        BuildingTests.School();
        var sword = EntityFunctionTests.WornWeapon(); // the leader's, worn in spars at home
        int cost = sword.CalcRepairCost();
        Assert.True(cost > 0);
        EntityFunctionTests.Afford(cost);
        Engine.ClearLog();
        // the smithy's repair screen lists it; its row mends it for its price
        BuildingTests.OpenBuilding(Room(BuildingType.Smithy, "23").ID);
        SmithyTests.Tab(BootedGame.Panel<PanelSmithy>(), "锻造");
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(BootedGame.Panel<PanelSmithy>(), "RepairBtn").gameObject));
        var panel = BootedGame.Panel<PanelRepairEquip>();
        int money = ItemModel.Instance.GetMoney();
        EntityFunctionTests.RepairRow(panel, sword);
        Assert.False(sword.IsDamaged());
        Assert.Equal(money - cost, ItemModel.Instance.GetMoney());
        UIManager.Instance.Close(panel);
        UIManager.Instance.CloseUnique(PanelEnum.Smithy);
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
    }

    [Fact]
    public void ThePoisonRoomMakesAPoisonAndEmpoisonsASword()
    {
        ShopTests.Buy(("snake_gall", 1), ("toad_skin", 1));
        var room = Room(BuildingType.PoisonRoom, "22");
        var vault = ItemModel.Instance.Inventory[InventoryType.Vault];
        ItemModel.Instance.Inventory.AddItem(InventoryType.Vault, "iron_sword", 1); // a give: no seller on the island has swords
        int gall = vault.GetItemAmount("snake_gall"), skin = vault.GetItemAmount("toad_skin");
        int chrID = CharacterModel.Instance.GetPlayerChrIDList().First(id => id != CharacterModel.Instance.GetLeader().ID);
        var chr = CharacterModel.Instance.GetChrByID(chrID);
        int stamina = chr.GetCurrentValue(CharacterPropertyType.Stamina); // a make takes 5000 stamina
        Engine.ClearLog();
        // the poison room's make-poison button opens the screen, which asks who works it
        BuildingTests.OpenBuilding(room.ID);
        var roomPanel = BootedGame.Panel<PanelPoisonRoom>();
        SmithyTests.Tab(roomPanel, "介绍"); // the summary tab shows no make-poison button; it stands in the 炼毒 tab
        Assert.False(NewGameSetup.ButtonNamed(roomPanel, "MakePoisonBtn").gameObject.activeInHierarchy);
        SmithyTests.Tab(roomPanel, "炼毒");
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(roomPanel, "MakePoisonBtn").gameObject));
        var make = BootedGame.Panel<PanelMakePoison>();
        BuildingTests.SelectCharacter(chrID);
        // two materials sharing an effect are ticked in the "All" tab, and Make mixes them
        for (int i = 0; i < 2; i++)
            make.ItemList.GetItem(i).GetComponent<UnityEngine.UI.Toggle>().isOn = true;
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(make, "MakeBtn").gameObject));
        var poison = vault.GetInventoryList((int)ItemType.Medicine).Select(id => ItemModel.Instance.GetItemDataByID(id)).Last(i => i.InfoID == "poison");
        Assert.Equal("p_numb", poison.ContainPoison.PoisonEffects.Single().EffectID);
        Assert.Contains("麻痹之毒", poison.GetName()); // named after its effect
        Assert.Equal(gall - 1, vault.GetItemAmount("snake_gall"));
        Assert.Equal(skin - 1, vault.GetItemAmount("toad_skin"));
        Assert.True(ItemModel.Instance.IsPoisonEffectUnlocked("toad_skin", "p_numb")); // the shared effect is now known
        Assert.Equal(stamina - 5000, chr.GetCurrentValue(CharacterPropertyType.Stamina));
        UIManager.Instance.Close(make);
        // the room's empoison screen: pick the poison and a sword in the vault, and Empoison coats the sword
        var sword = vault.GetInventoryList((int)ItemType.Equipment).Select(id => ItemModel.Instance.GetItemDataByID(id)).First(i => i.InfoID == "iron_sword" && i.ContainPoison == null);
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(roomPanel, "EmpoisonBtn").gameObject));
        var empoison = BootedGame.Panel<PanelEmpoison>();
        Engine.RunFrames(1); // the screen draws: its lists lay out the rows their pages hold
        Assert.True(Engine.Click(Row(empoison.PoisonList, poison.ID)));
        // the founders' worn swords come first: the list is scrolled down to the vault's
        var shown = (System.Collections.Generic.List<int>)typeof(PanelEmpoison).GetField("ItemIDList", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(empoison);
        empoison.ItemList.LookatByIdx(shown.IndexOf(sword.ID));
        Engine.RunFrames(1);
        Assert.True(Engine.Click(Row(empoison.ItemList, sword.ID)));
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(empoison, "EmpoisonBtn").gameObject));
        var coated = vault.GetInventoryList((int)ItemType.Equipment).Select(id => ItemModel.Instance.GetItemDataByID(id)).Single(i => i.ContainPoison != null);
        Assert.Equal("p_numb", coated.ContainPoison.PoisonEffects.Single().EffectID);
        Assert.Null(ItemModel.Instance.GetItemDataByID(poison.ID)); // the poison is used up
        UIManager.Instance.Close(empoison);
        UIManager.Instance.Close(roomPanel);
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
    }

    /// <summary>The row of an item list that shows the given item.</summary>
    static GameObject Row(ItemList list, int itemID) =>
        Enumerable.Range(0, list.Count).Select(i => list.GetItem(i)).First(t => t.GetComponent<UIItemData>().ItemID == itemID).gameObject;
}

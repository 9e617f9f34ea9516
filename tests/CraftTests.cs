using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The workshop rooms: each is built, given a product plan, worked by a disciple while time runs.</summary>
[Collection("Game")]
public class CraftTests
{
    public CraftTests(BootedGame game) { }

    static void Log(string file) => System.IO.File.WriteAllLines("/tmp/worldA/" + file, Engine.GetLog().Select(l => l.type + " " + l.message + "\n" + l.stackTrace));

    /// <summary>The finished building of this type, built in the given region when there is none yet.</summary>
    public static BuildingData Room(BuildingType type, string regionID) =>
        BuildingModel.Instance.GetFinishedBuilding((int)type) ?? BuildingTests.Build((int)type, regionID);

    /// <summary>
    /// A produce room (kitchen, tailor, handwork, workshop, dispensary): the room's plan list gets the
    /// recipe (PanelProduce's add button), a disciple is scheduled to the room's work, and time runs
    /// until the product reaches the vault.
    /// </summary>
    static void Produce(BuildingType type, string regionID, string recipeID)
    {
        BuildingTests.School();
        var room = Room(type, regionID);
        var recipe = RecipeModel.Instance.GetRecipeInfoByID(recipeID);
        var typeInfo = RecipeModel.Instance.GetRecipeTypeInfo(recipe.RecipeType);
        var vault = ItemModel.Instance.Inventory[InventoryType.Vault];
        foreach (var m in recipe.Materials)
            ItemModel.Instance.Inventory.AddItem(InventoryType.Vault, m.InfoID, m.Amount);
        int material = vault.GetItemAmount(recipe.Materials[0].InfoID);
        int product = vault.GetItemAmount(recipe.ItemInfoID);
        Engine.ClearLog();
        var produce = ProduceModel.Instance.GetProduceData(room.ID);
        Assert.NotNull(produce);
        Assert.True(produce.AddProduct(recipeID));
        int chrID = CharacterModel.Instance.GetPlayerChrIDList().First(id => id != CharacterModel.Instance.GetLeader().ID);
        Assert.True(ScheduleModel.Instance.ScheduleChr(chrID, room.ID, (int)typeInfo.Dispatch));
        // the materials are taken when the work starts
        Assert.Equal(material - recipe.Materials[0].Amount, vault.GetItemAmount(recipe.Materials[0].InfoID));
        Assert.True(BuildingTests.RunTime(() => vault.GetItemAmount(recipe.ItemInfoID) > product, 3000));
        Assert.Equal(product + recipe.Amount, vault.GetItemAmount(recipe.ItemInfoID));
        Log("craft-" + type + ".txt");
        Assert.Empty(BuildingTests.ErrorsFrom("Produce", "Recipe", "Building", type + "Model"));
        ScheduleModel.Instance.UnScheduleChr(chrID);
    }

    [Fact]
    public void TheKitchenCooksADish() => Produce(BuildingType.Kitchen, "5", "r_rice_dish");

    [Fact]
    public void TheTailorRoomSewsARobe() => Produce(BuildingType.TailorRoom, "6", "r_robe");

    [Fact]
    public void TheHandworkRoomMakesAFan() => Produce(BuildingType.HandworkRoom, "7", "r_fan");

    [Fact]
    public void TheWorkshopProcessesPlanks() => Produce(BuildingType.Workshop, "8", "r_plank");

    [Fact]
    public void TheDispensaryMakesASalve() => Produce(BuildingType.Dispensary, "16", "r_salve");
}

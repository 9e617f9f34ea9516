using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The functions that the world's entities offer (MapEntity.EntityFunctionDataMap), each from the entity's row on the map.</summary>
[Collection("Game")]
public class EntityFunctionTests
{
    public EntityFunctionTests(BootedGame game) { }

    /// <summary>The leader's weapon, worn in spars at home (a parried blow wears the blades now and then): spar after spar until it is.</summary>
    internal static ItemData WornWeapon()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var weapon = ItemModel.Instance.GetItemDataByID(CharacterModel.Instance.GetLeader().EquipMap[(int)EquipmentPosition.Weapon]);
        for (int i = 0; i < 5 && !weapon.IsDamaged(); i++)
            JoinsTests.Compete();
        Assert.True(weapon.IsDamaged());
        return weapon;
    }

    /// <summary>The repair screen's row of the item: a click mends it alone, for its own price.</summary>
    internal static void RepairRow(Component panel, ItemData item)
    {
        Engine.RunFrames(1);
        Assert.True(Engine.Click(panel.GetComponentsInChildren<UIItemData>().Single(u => u.ItemID == item.ID).gameObject));
    }

    /// <summary>
    /// A give of the price where the purse holds less (the jobs before may spend the shared school's purse to the last
    /// coin); paid, the purse is back at what it held, not emptied for the jobs after.
    /// </summary>
    internal static void Afford(int price)
    {
        if (ItemModel.Instance.GetMoney() < price)
            ItemModel.Instance.AddMoney(price, MsgShowType.None);
    }

    [Fact]
    public void TheIslandsDoctorTreatsAHurtDiscipleForSilver()
    {
        var hurt = JoinsTests.Compete(); // a spar at home leaves the disciple cut
        Assert.True(hurt.NeedTreat());
        WorldDataTests.TravelTo("xuanyuandao", "轩", id => id == hurt.ID);
        var doctor = MapEntityModel.Instance.GetEntityData("doctor"); // in the medicine shop
        WorldDataTests.WalkTo(doctor);
        Afford(300);
        int money = ItemModel.Instance.GetMoney();
        Engine.ClearLog();
        WorldDataTests.Interact(doctor, GeneralInteractionType.Treat);
        BuildingTests.AnswerYes(); // the price
        BuildingTests.SelectCharacter(hurt.ID);
        Assert.Equal(money - 300, ItemModel.Instance.GetMoney());
        Assert.False(hurt.NeedTreat());
        Assert.Contains(hurt.InjuryMap.Values, i => i.Status == (int)InjuryStatus.Treating && i.TreatEffect > 0);
        Assert.Contains(hurt.InjuryMap.Values, i => i.Status == (int)InjuryStatus.Treating && i.TreatEffect == 30); // his 医理 100 adds four steps of 5 to the salve's 10 (was 10: 坐诊 named no knowledge)
        UIManager.Instance.CloseUnique(PanelEnum.EntityDetail);
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
        WorldDataTests.RideHome();
    }

    [Fact]
    public void ANightAtTheInnLeavesThePartyWellRested()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var waiter = ShopTheatreTests.GoTo("inn_waiter"); // in the island's hall
        Afford(200);
        int money = ItemModel.Instance.GetMoney();
        Engine.ClearLog();
        WorldDataTests.Interact(waiter, GeneralInteractionType.Lodging);
        BuildingTests.AnswerYes();
        UIManager.Instance.CloseUnique(PanelEnum.EntityDetail);
        Assert.True(Engine.RunUntil(() => !MapModel.Instance.IsAnimating(), 300));
        Assert.Equal(money - 200, ItemModel.Instance.GetMoney());
        var room = MapModel.Instance.GetCurRegionInfo();
        Assert.True(room.CheckAttributes(RegionAttributes.RestRoom));
        Assert.Equal("轩辕岛·客房", BootedGame.Panel<PanelMap>().Container["Title"].TextMeshProUGUI.text); // the map screen names the room
        Assert.Contains(RecordModel.Instance.mUserData.RecordList, r => r.Text.Contains("领你进了客房"));
        // the night passes in the room: the party comes out of it well rested
        Assert.True(BuildingTests.RunTime(() => MapModel.Instance.mUserData.IsWellRested, 600));
        Assert.Contains(RecordModel.Instance.mUserData.RecordList, r => r.Text.Contains("歇足了精神"));
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
        WorldDataTests.RideHome();
    }

    [Fact]
    public void TheSmithRepairsTheLeadersWornWeaponForSilver()
    {
        var sword = WornWeapon();
        var smith = ShopTheatreTests.GoTo("badao_smith"); // in the smithy
        int cost = sword.CalcRepairCost();
        Afford(cost);
        int money = ItemModel.Instance.GetMoney();
        Engine.ClearLog();
        WorldDataTests.Interact(smith, GeneralInteractionType.Repair);
        var panel = BootedGame.Panel<PanelRepairEquip>();
        Assert.NotNull(panel);
        RepairRow(panel, sword);
        Assert.False(sword.IsDamaged());
        Assert.Equal(money - cost, ItemModel.Instance.GetMoney());
        UIManager.Instance.Close(panel);
        UIManager.Instance.CloseUnique(PanelEnum.EntityDetail);
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
        WorldDataTests.RideHome();
    }

    [Fact]
    public void TheInformantTellsOfARandomQuestThatIsThenTraced()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var quests = RandomQuestModel.Instance;
        RandomQuestData Rumour() => quests.GetAllQuestDataMap().Values.FirstOrDefault(q => q.InfoID == "rq_treasure");
        Assert.True(BuildingTests.RunTime(() => Rumour() != null, 3000)); // drawn as time passes
        var informant = ShopTheatreTests.GoTo("informant"); // in the gambling house
        var quest = Rumour();
        Engine.ClearLog();
        WorldDataTests.Interact(informant, GeneralInteractionType.Ask);
        var panel = BootedGame.Panel<PanelRandomQuest>();
        Assert.NotNull(panel);
        Assert.Equal("寺中藏宝", panel.TitleText.text);
        Assert.Contains("包打听压低声音", panel.DescText.text);
        panel.TraceToggle.isOn = true;
        Assert.True(quest.Tracing);
        UIManager.Instance.Close(panel);
        // the trace log lists it, its new entry open: it tells what is traced (it was blank)
        var entry = BootedGame.Panel<PanelTraceLog>().GetComponentsInChildren<UITrackingEntry>().Single(e => e.Type == TrackingType.RandomQuest && e.IntID == quest.ID);
        Assert.Equal("听说轩辕岛寺庙的地窖里藏着宝物。", entry.GetComponentsInChildren<TMPro.TextMeshProUGUI>().Single(t => t.name == "Desc").text);
        UIManager.Instance.CloseUnique(PanelEnum.EntityDetail);
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
        WorldDataTests.RideHome();
    }

    [Fact]
    public void TheBoatmanFerriesThePartyFromTheIslandHomeForItsFare()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var map = MapModel.Instance;
        var boatman = ShopTheatreTests.GoTo("boatman"); // at the island's training ground
        Afford(50);
        int money = ItemModel.Instance.GetMoney();
        Engine.ClearLog();
        WorldDataTests.Interact(boatman, GeneralInteractionType.Ship);
        var detail = BootedGame.Panel<PanelEntityDetail>();
        Engine.RunFrames(1);
        var ferry = detail.GetComponentsInChildren<UIInteraction>().Single(u => u.Type == UIInteractionType.Custom);
        Assert.Equal("[1].门派·山门", ferry.GetComponentsInChildren<TMPro.TextMeshProUGUI>(true).First(t => t.gameObject.name == "Name").text);
        Assert.True(Engine.Click(ferry.gameObject));
        Assert.True(Engine.RunUntil(() => map.mUserData.LocationID == "home" && !map.IsAnimating(), 300));
        WorldDataTests.Arrive();
        Assert.Equal(money - 50, ItemModel.Instance.GetMoney());
        Assert.Contains(RecordModel.Instance.mUserData.RecordList, r => r.Text.Contains("船夫船钱"));
        Assert.Contains(RecordModel.Instance.mUserData.RecordList, r => r.Text.Contains("船靠了岸，到了门派"));
        Assert.False(MapModel.IsTraveling);
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
    }

    [Fact]
    public void APoisonIsPutOnASwordAtThePoisonToolAndWashedOffAtTheWell()
    {
        ShopTests.Buy(("snake_gall", 1), ("toad_skin", 1));
        ItemTests.Pack("snake_gall");
        ItemTests.Pack("toad_skin");
        var backpack = ItemModel.Instance.Inventory[InventoryType.Backpack];
        ItemModel.Instance.Inventory.AddItem(InventoryType.Backpack, "iron_sword", 1); // a give: no seller on the island has swords
        var sword = backpack.GetInventoryList((int)ItemType.Equipment).Select(ItemModel.Instance.GetItemDataByID).Last(i => i.InfoID == "iron_sword");
        var leader = CharacterModel.Instance.GetLeader();
        Engine.ClearLog();
        // the poison tool at home mixes the poison (its make-poison row) and puts it on the sword (its empoison row)
        var tool = JobGapsATests.MixPoison(leader.ID);
        var poison = backpack.GetInventoryList((int)ItemType.Medicine).Select(ItemModel.Instance.GetItemDataByID).Last(i => i.InfoID == "poison");
        WorldDataTests.Interact(tool, GeneralInteractionType.Empoison);
        UIManager.Instance.CloseUnique(PanelEnum.EntityDetail);
        var empoison = BootedGame.Panel<PanelEmpoison>();
        Assert.NotNull(empoison);
        Engine.RunFrames(1);
        Assert.True(Engine.Click(Row(empoison.PoisonList, poison.ID)));
        Assert.StartsWith("·<indent=1em>每回合开始时", empoison.PoisonEffectText.text); // one bullet to the poison's effect
        var shown = (System.Collections.Generic.List<int>)typeof(PanelEmpoison).GetField("ItemIDList", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(empoison);
        empoison.ItemList.LookatByIdx(shown.IndexOf(sword.ID)); // the party's own weapons come first
        Engine.RunFrames(1);
        Assert.True(Engine.Click(Row(empoison.ItemList, sword.ID)));
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(empoison, "EmpoisonBtn").gameObject));
        Assert.True(sword.IsPoisoned());
        UIManager.Instance.Close(empoison);
        // the well on the island washes it clean
        var well = ShopTheatreTests.GoTo("well");
        WorldDataTests.Interact(well, GeneralInteractionType.Wash);
        UIManager.Instance.CloseUnique(PanelEnum.EntityDetail);
        var pick = BootedGame.Panel<PanelSelectBackpack>();
        Assert.NotNull(pick);
        Engine.RunFrames(1);
        var row = pick.mItemList.m_trans_list.First(t => t.gameObject.activeSelf && t.Find("Name").GetComponent<TMPro.TextMeshProUGUI>().text == sword.GetName());
        Assert.True(Engine.Click(row.GetComponentInChildren<Button>().gameObject));
        Assert.False(sword.IsPoisoned());
        Assert.Contains(RecordModel.Instance.mUserData.RecordList, r => r.Text.Contains("洗干净了"));
        UIManager.Instance.CloseUnique(PanelEnum.SelectBackpack);
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
        WorldDataTests.RideHome();
    }

    [Fact]
    public void HerbsAreGatheredAStrongboxIsUnlockedOpenedAndShutAndACellarEntered()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var map = MapModel.Instance;
        var backpack = ItemModel.Instance.Inventory[InventoryType.Backpack];
        var bush = ShopTheatreTests.GoTo("herb_bush"); // at the temple
        int herbs = backpack.GetItemAmount("herb");
        Engine.ClearLog();
        WorldDataTests.Interact(bush, GeneralInteractionType.Gather);
        var gathered = WorldDataTests.OpenDetail(bush);
        Assert.Equal("采过的草药丛", gathered.TitleText.text); // gathered, it is named by its open state (was blank)
        Assert.Equal("草药已被采过，只剩些枝叶。", gathered.Container["Introduction"].TextMeshProUGUI.text); // and described by it (was blank)
        UIManager.Instance.CloseUnique(PanelEnum.EntityDetail);
        Assert.Equal(herbs + 2, backpack.GetItemAmount("herb"));
        // the pawnshop's strongbox: its lock is picked, then it is opened (its container row shows) and shut
        var box = (EnvironmentEntity)MapEntityModel.Instance.GetEntityData("strongbox");
        Assert.True(box.NeedUnLock());
        WorldDataTests.Interact(box, GeneralInteractionType.UnLock);
        UIManager.Instance.CloseUnique(PanelEnum.EntityDetail);
        Assert.False(box.NeedUnLock());
        WorldDataTests.Interact(box, GeneralInteractionType.SwitchOn);
        Assert.True(box.GetTarget<EnvironmentObjData>().IsOn);
        Assert.Equal("打开的铁柜", BootedGame.Panel<PanelEntityDetail>().TitleText.text); // (was blank)
        Assert.Contains(BootedGame.Panel<PanelEntityDetail>().GetComponentsInChildren<UIInteraction>(), u => u.Type == UIInteractionType.General && u.GeneralInteractionID == (int)GeneralInteractionType.PutInAndTakeOut);
        Assert.False(BootedGame.Panel<PanelEntityDetail>().transform.Find("InfoRoot/CharacterInfo").gameObject.activeInHierarchy); // a thing shows no one's portrait
        Assert.DoesNotContain(new[] { BootedGame.Panel<PanelEntityDetail>().FavorDegreeText, BootedGame.Panel<PanelEntityDetail>().HatredText }, t => t.gameObject.activeInHierarchy); // nor anyone's favor or hatred
        UIManager.Instance.CloseUnique(PanelEnum.EntityDetail);
        WorldDataTests.Interact(box, GeneralInteractionType.SwitchOff);
        UIManager.Instance.CloseUnique(PanelEnum.EntityDetail);
        Assert.False(box.GetTarget<EnvironmentObjData>().IsOn);
        // the temple's cellar door takes the party down into the cellar
        var cellar = MapEntityModel.Instance.GetEntityData("cellar");
        WorldDataTests.Interact(cellar, GeneralInteractionType.Enter);
        UIManager.Instance.CloseUnique(PanelEnum.EntityDetail);
        WorldDataTests.Arrive();
        Assert.True(map.IsPlayerPosition("xuanyuandao", "dijiao"));
        MapTests.OverviewShowsTheMapThePartyIsOn(); // the cellar drawn, the party's cell among the island's
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
        WorldDataTests.RideHome();
    }

    /// <summary>The row of an item list that shows the given item.</summary>
    static GameObject Row(ItemList list, int itemID) =>
        Enumerable.Range(0, list.Count).Select(i => list.GetItem(i)).First(t => t.GetComponent<UIItemData>()?.ItemID == itemID).gameObject;
}

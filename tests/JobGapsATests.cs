using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Xunit.Abstractions;

/// <summary>Sub-purposes of the jobs that no other test drives: hot keys rebound on the setting screen, the calendar, the map
/// overview, the main city, the inventory's filter and sorter, recipe collection and the produce screen, poisoning, plastic surgery.</summary>
[Collection("Game")]
public class JobGapsATests
{
    readonly ITestOutputHelper output;
    public JobGapsATests(BootedGame game, ITestOutputHelper output) { this.output = output; }

    void Dump() { foreach (var e in Engine.GetLog().Where(e => e.type == LogType.Error || e.type == LogType.Exception)) output.WriteLine(e.message + "\n" + e.stackTrace); }

    static MapEntityData Surgeon()
    {
        var surgeon = MapEntityModel.Instance.GetEntityData("xuanyuandao-daozhu_0_20200513224554");
        WorldDataTests.TravelTo(surgeon.LocationID, MapModel.Instance.GetMapInfo(surgeon.LocationID).GetName().Substring(0, 1)); // he travels between the cities (his AI)
        WorldDataTests.WalkTo(surgeon);
        return surgeon;
    }

    [Fact]
    public void PlasticSurgeryGivesTheChosenPartyMemberANewFaceForItsFee()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var map = MapModel.Instance;
        var chr = CharacterModel.Instance.GetChrByID(map.mUserData.DispatchedChrIDList[0]);
        var surgeon = Surgeon(); // the island's host also does faces
        ItemModel.Instance.AddMoney(10000, MsgShowType.None); // a give: the fee is ten times the new game's purse, beyond what this play earns
        int money = ItemModel.Instance.GetMoney();
        var before = CharacterModel.Instance.GetChrImage(chr, true);
        Engine.ClearLog();
        // the surgeon asks whom of the party, names the fee, and the paid surgery opens on that face
        WorldDataTests.Interact(surgeon, GeneralInteractionType.PlasticSurgery);
        BuildingTests.SelectCharacter(chr.ID);
        BuildingTests.AnswerYes();
        Assert.Equal(money - 10000, ItemModel.Instance.GetMoney());
        var surgery = BootedGame.Panel<PanelPlasticSurgery>();
        Assert.NotNull(surgery);
        // a fresh random face, then OK and yes: the character wears it
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(surgery, "RandomBtn").gameObject));
        var edited = (CharacterImageSet)typeof(PanelPlasticSurgery).GetField("EditingSet", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(surgery);
        // each part's selector: Next walks all its pictures round to the one shown, and Prev walks back
        var selectors = surgery.ConfigUI.GetComponentsInChildren<Button>().Where(b => b.name == "NextBtn").Select(b => b.transform.parent).ToList();
        Assert.NotEmpty(selectors);
        foreach (var selector in selectors)
        {
            var shown = selector.Find("SpNameText").GetComponent<TMPro.TextMeshProUGUI>();
            string start = shown.text; // "n/count"
            int count = int.Parse(start.Split('/')[1]);
            foreach (var button in new[] { "NextBtn", "PreBtn" })
                for (int i = 0; i < count; i++)
                {
                    Assert.True(Engine.Click(selector.Find(button).gameObject));
                    Assert.Equal(i == count - 1, shown.text == start);
                }
        }
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(surgery, "OKBtn").gameObject));
        BuildingTests.AnswerYes();
        Engine.RunFrames(2);
        Assert.Null(BootedGame.Panel<PanelPlasticSurgery>());
        Assert.Same(edited, CharacterModel.Instance.GetChrImage(chr, true));
        Assert.NotSame(before, edited);
        Assert.Contains(edited.PartDict, p => p.Value.SPName != before.PartDict[p.Key].SPName); // the random face differs
        Dump();
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
        WorldDataTests.WalkTo(MapModel.Instance.mGameData.HomeMapID, MapModel.Instance.GetMapInfo(MapModel.Instance.mGameData.HomeMapID).StartRegionID);
    }

    [Fact]
    public void PlasticSurgeryWithoutTheFeeIsRefusedAndLeavesTheFaceAndPurse()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var map = MapModel.Instance;
        var chr = CharacterModel.Instance.GetChrByID(map.mUserData.DispatchedChrIDList[0]);
        var surgeon = Surgeon();
        int held = ItemModel.Instance.GetMoney();
        ItemModel.Instance.AddMoney(9999 - held, MsgShowType.None); // a give (or take): the purse one short of the fee, a sum this play doesn't come to
        var face = CharacterModel.Instance.GetChrImage(chr, true);
        var records = new List<string>();
        System.Action<RecordData> onRecord = r => records.Add(r.Text);
        EventDispatcher.AddListener("Record.AddRecord", onRecord);
        Engine.ClearLog();
        WorldDataTests.Interact(surgeon, GeneralInteractionType.PlasticSurgery);
        BuildingTests.SelectCharacter(chr.ID);
        BuildingTests.AnswerYes();
        EventDispatcher.RemoveListener("Record.AddRecord", onRecord);
        Assert.Null(BootedGame.Panel<PanelPlasticSurgery>());
        Assert.Equal(9999, ItemModel.Instance.GetMoney());
        Assert.Same(face, CharacterModel.Instance.GetChrImage(chr, true));
        Assert.Contains("银两不足，需要10000", records); // the record says the money is short
        ItemModel.Instance.AddMoney(held - 9999, MsgShowType.None); // the purse put back as it was
        Dump();
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
        UIManager.Instance.CloseUnique(PanelEnum.EntityDetail);
        WorldDataTests.GoHome();
    }

    [Fact]
    public void TheSchoolButtonsMainCityListsTheBuildingsAndOpensOne()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var house = CraftTests.Room(BuildingType.House, "3");
        var model = BuildingModel.Instance;
        var main = BootedGame.Panel<PanelMain>();
        Engine.ClearLog();
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(main, "SchoolBtn").gameObject));
        Engine.RunFrames(2);
        var city = BootedGame.Panel<PanelMainCity>();
        Assert.NotNull(city);
        var lists = (Dictionary<int, ItemList>)typeof(PanelMainCity).GetField("mBuildingItemListMap", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(city);
        int Rows() => lists.Values.Sum(l => l.Count);
        static Dictionary<int, TransformContainer> rows(PanelMainCity c) => (Dictionary<int, TransformContainer>)typeof(PanelMainCity).GetField("mUIMap", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(c);
        // one row per building of the school
        Assert.Equal(model.GetAllBuildingData().Count, Rows());
        // a site placed while the city is open gets its (masked) row, and loses it when taken down
        var info = model.GetBuildingInfoByID((int)BuildingType.Smithy);
        var site = BuildingTests.Place(info.ID, "4");
        Assert.Equal(model.GetAllBuildingData().Count, Rows());
        Assert.True(rows(city).ContainsKey(site.ID));
        var construction = UIManager.Instance.OpenUnique(PanelEnum.BuildingConstruction, site.ID); // the site's Cancel button
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(construction, "CancelBtn").gameObject));
        Engine.RunFrames(1);
        Assert.Null(model.GetBuildingDataByID(site.ID));
        Assert.Equal(model.GetAllBuildingData().Count, Rows());
        // clicking the house's row opens the house, and the city's close button closes it
        Assert.True(Engine.Click(rows(city)[house.ID].transform.gameObject));
        Engine.RunFrames(2);
        var panel = BootedGame.Panel<PanelHouse>();
        Assert.NotNull(panel);
        UIManager.Instance.Close(panel);
        Engine.RunFrames(1);
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(city, "CloseBtn").gameObject));
        Engine.RunFrames(1);
        Assert.Null(BootedGame.Panel<PanelMainCity>());
        Dump();
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
    }

    /// <summary>The home poison tool's make-poison interaction mixes the backpack's two parts, worked by the party
    /// member picked; returns the tool.</summary>
    internal static MapEntityData MixPoison(int chrID)
    {
        var tool = MapEntityModel.Instance.GetEntityData("home_poison_tool");
        WorldDataTests.WalkTo(tool);
        WorldDataTests.Interact(tool, GeneralInteractionType.MakePoison);
        UIManager.Instance.CloseUnique(PanelEnum.EntityDetail);
        var make = BootedGame.Panel<PanelMakePoison>();
        BuildingTests.SelectCharacter(chrID);
        for (int i = 0; i < 2; i++)
            make.ItemList.GetItem(i).GetComponent<Toggle>().isOn = true;
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(make, "MakeBtn").gameObject));
        UIManager.Instance.Close(make);
        return tool;
    }

    [Fact]
    public void APoisonIsMixedFromTheBackpackAndSlippedToAHostageBroughtHome()
    {
        ShopTests.Buy(("snake_gall", 1), ("toad_skin", 1));
        var map = MapModel.Instance;
        var backpack = ItemModel.Instance.Inventory[InventoryType.Backpack];
        var poisoner = CharacterModel.Instance.GetChrByID(map.mUserData.DispatchedChrIDList[0]);
        // the island's second heroine: the knight youxia is beaten and woken in the kidnap job, which two faints
        // within half a day would keep from waking
        var entity = MapEntityModel.Instance.GetEntityData("nvxia_2");
        var target = entity.GetTarget<Character>();
        Engine.ClearLog();
        // the party goes to her wherever she travels, beats her to comatose and kidnaps her: bound, she follows as
        // the hostage, home too, where the poison is mixed (a ride home puts the backpack's goods in the vault)
        ShopTheatreTests.GoTo("nvxia_2");
        WorldDataTests.Interact(entity, GeneralInteractionType.Hit);
        BuildingTests.AnswerYes();
        Assert.True(QuestTests.FightOut());
        WorldDataTests.Interact(entity, GeneralInteractionType.Kidnap);
        CharacterInteractionTests.Settle();
        Assert.Equal(EntityState.TiedUp, entity.State);
        UIManager.Instance.CloseUnique(PanelEnum.EntityDetail);
        WorldDataTests.GoHome();
        // the inventory's backpack screen puts the vault's rows in the backpack
        ItemTests.Pack("snake_gall");
        ItemTests.Pack("toad_skin");
        int stamina = poisoner.GetCurrentValue(CharacterPropertyType.Stamina); // as the data starts it, no stamina given
        int moral = poisoner.GetCurrentValue(CharacterPropertyType.Moral);
        MixPoison(poisoner.ID);
        Assert.Equal(stamina - 5000, poisoner.GetCurrentValue(CharacterPropertyType.Stamina)); // a make takes 5000
        WorldDataTests.WalkTo(entity);
        var poison = backpack.GetInventoryList((int)ItemType.Medicine).Select(id => ItemModel.Instance.GetItemDataByID(id)).Last(i => i.InfoID == "poison");
        Assert.Equal(-1, poison.ContainPoison.EmpoisonChrID);
        int poisons = poison.Amount;
        // the poison interaction: the party member (first row) slips the picked poison to the target,
        // which, bound as the kidnap left it, can't see it coming
        try
        {
            // the character's row on the map opens its detail, whose interaction list offers the poison
            Engine.RunFrames(2);
            var mapRow = BootedGame.Panel<PanelMap>().GetComponentsInChildren<UIEntityData>().First(u => u.EntityID == entity.ID);
            Assert.True(Engine.Click(mapRow.gameObject));
            var detail = BootedGame.Panel<PanelEntityDetail>();
            Assert.NotNull(detail);
            var poisonRow = detail.GetComponentsInChildren<UIInteraction>().Single(u => u.Type == UIInteractionType.General && u.GeneralInteractionID == (int)GeneralInteractionType.Poison);
            Assert.True(Engine.Click(poisonRow.gameObject));
            Engine.RunFrames(1); // the poison list lays out its rows
            var panel = BootedGame.Panel<PanelPoisoning>();
            Assert.NotNull(panel);
            var list = (DynamicItemList)typeof(PanelPoisoning).GetField("m_PoisonList", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(panel);
            var row = Enumerable.Range(0, list.Count).Select(i => list.GetItem(i)).First(t => list.TryGetItemIndex(t, out int n) && list.TryGetData<ItemData>(n, out var d) && d.ID == poison.ID);
            row.GetComponent<Toggle>().isOn = true;
            Assert.True(Engine.Click(NewGameSetup.ButtonNamed(panel, "ConfirmBtn").gameObject));
            Assert.Null(BootedGame.Panel<PanelPoisoning>());
            Assert.True(Engine.RunUntil(() => BootedGame.Panel<PanelInteractionProgress>() == null, 600));
        }
        finally { UIManager.Instance.CloseUnique(PanelEnum.EntityDetail); }
        Assert.Contains(target.PoisonList, id => PoisonModel.Instance.GetPoison(id).EffectID == "p_numb");
        Assert.Equal(poisons - 1, ItemModel.Instance.GetItemDataByID(poison.ID)?.Amount ?? 0);
        Assert.Equal(moral - 2, poisoner.GetCurrentValue(CharacterPropertyType.Moral));
        // the poisoner's nature takes the deed ill or gladly (心中颇为不快/舒畅): the detail lists that mood; a cunning one
        // (狡黠多变) takes it either way and gets none
        if ((ChrNature)poisoner.Nature != ChrNature.Cunning)
            SchoolLifeTests.ShowsModifier(poisoner.ID, (ChrNature)poisoner.Nature is ChrNature.Sinister or ChrNature.Cruel ? "142" : "141");
        else
            Assert.False(poisoner.HasModifier("141") || poisoner.HasModifier("142"));
        target.ClearPoison(); // cured by hand, so later fights don't inherit it: an untreated poison doesn't wear off with time
        // untied, she is let go, and the party comes home
        WorldDataTests.Interact(entity, GeneralInteractionType.Untie);
        BuildingTests.AnswerYes();
        Assert.Equal(EntityState.Normal, entity.State);
        UIManager.Instance.CloseUnique(PanelEnum.EntityDetail);
        WorldDataTests.GoHome();
        Dump();
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
    }

    [Fact]
    public void TheInventorysFilterAndSorterNarrowAndReorderItsList()
    {
        ShopTests.Buy(("toad_skin", 1)); // grade 1, among the new game's wood and rice (grade 0)
        Engine.ClearLog();
        var panel = UIManager.Instance.OpenUnique(PanelEnum.Inventory) as PanelInventory;
        Engine.RunFrames(2);
        var shown = (List<int>)typeof(PanelInventory).GetField("ShowingInventoryList", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(panel);
        ItemInfo Info(int id) { ItemModel.Instance.TryGetItemInfo(ItemModel.Instance.GetItemDataByID(id).InfoID, out var i); return i; }
        Assert.Contains(shown, id => Info(id).Grade == 0);
        // the filter: all grades off, grade 1 on, confirm: only grade 1 items are listed
        Assert.True(Engine.Click(panel.InventoryFilterUI.Button.gameObject));
        var filter = BootedGame.Panel<PanelItemFilter>();
        Assert.NotNull(filter);
        filter.AllGradeToggle.isOn = false;
        filter.GradeList.GetItem(1).GetComponent<Toggle>().isOn = true;
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(filter, "ConfirmBtn").gameObject));
        Assert.Null(BootedGame.Panel<PanelItemFilter>());
        Assert.NotEmpty(shown);
        Assert.All(shown, id => Assert.Equal(1, Info(id).Grade));
        // reset brings every item back
        Assert.True(Engine.Click(panel.InventoryFilterUI.Button.gameObject));
        filter = BootedGame.Panel<PanelItemFilter>();
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(filter, "ResetBtn").gameObject));
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(filter, "ConfirmBtn").gameObject));
        Assert.Contains(shown, id => Info(id).Grade == 0);
        // the sorter: its first key (type, ascending) flipped to descending and confirmed
        Assert.Equal(shown.Min(id => Info(id).Type), Info(shown[0]).Type);
        Assert.True(Engine.Click(panel.SorterUI.Button.gameObject));
        var sorter = BootedGame.Panel<PanelItemSorter>();
        Assert.NotNull(sorter);
        Engine.RunFrames(1); // the option list lays out its rows
        var options = (DynamicItemList)typeof(PanelItemSorter).GetField("m_SortOptionItemList", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(sorter);
        Assert.True(Engine.Click(options.GetItem(0).Find("SortDirectionBtn").gameObject));
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(sorter, "ConfirmBtn").gameObject));
        Assert.Null(BootedGame.Panel<PanelItemSorter>());
        Assert.Equal(shown.Max(id => Info(id).Type), Info(shown[0]).Type);
        Assert.Equal(SortDirection.Descending, ItemModel.Instance.Inventory.GetSortOptions("inventory")[0].Direction);
        // and its reset restores the default order
        Assert.True(Engine.Click(panel.SorterUI.Button.gameObject));
        sorter = BootedGame.Panel<PanelItemSorter>();
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(sorter, "ResetBtn").gameObject));
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(sorter, "ConfirmBtn").gameObject));
        Assert.Equal(shown.Min(id => Info(id).Type), Info(shown[0]).Type);
        UIManager.Instance.Close(panel);
        Dump();
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
    }

    [Fact]
    public void AHotKeyReboundOnTheSettingScreenIsSavedAndOpensTheSchoolOverview()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var map = GlobalUserSettingManager.Setting.HotkeyMap;
        Assert.DoesNotContain(KeyCode.F9, map.Values);
        Engine.ClearLog();
        // the option screen's setting button, then the school overview row's edit button and a key press
        var setting = OpenSetting();
        Assert.False(setting.MusicSlider.gameObject.activeInHierarchy); // the common tab's volumes stay in their tab
        var rows = (Dictionary<string, TransformContainer>)typeof(PanelSetting).GetField("mKeyUIMap", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(setting);
        Assert.True(Engine.Click(rows[HotkeyType.Travel.ToString()].transform.Find("EditBtn").gameObject));
        Engine.TapKey(KeyCode.F9);
        Engine.RunFrames(2);
        Assert.Equal(KeyCode.F9, map[HotkeyType.Travel.ToString()]);
        Assert.Equal("F9", rows[HotkeyType.Travel.ToString()].transform.Find("KeyCodeText").GetComponent<TextMeshProUGUI>().text);
        CloseSetting(setting);
        // closing saved it to disk
        var saved = LitJson.JsonMapper.ToObject<GlobalUserSetting>(FileUtil.UserDataDir + GlobalUserSettingManager.DataPath, false);
        Assert.Equal(KeyCode.F9, saved.HotkeyMap[HotkeyType.Travel.ToString()]);
        // on the main screen the new key opens the school overview and closes it again
        Engine.TapKey(KeyCode.F9);
        Engine.RunFrames(2);
        Assert.NotNull(BootedGame.Panel<PanelMainCity>());
        Engine.TapKey(KeyCode.F9);
        Engine.RunFrames(2);
        Assert.Null(BootedGame.Panel<PanelMainCity>());
        // the hot key page's reset brings the default back; Backspace on a row unbinds its key
        setting = OpenSetting();
        rows = (Dictionary<string, TransformContainer>)typeof(PanelSetting).GetField("mKeyUIMap", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(setting);
        Assert.True(Engine.Click(rows[HotkeyType.Travel.ToString()].transform.Find("EditBtn").gameObject));
        Engine.TapKey(KeyCode.Backspace);
        Engine.RunFrames(2);
        Assert.Equal(KeyCode.None, map[HotkeyType.Travel.ToString()]);
        Assert.Equal("", rows[HotkeyType.Travel.ToString()].transform.Find("KeyCodeText").GetComponent<TextMeshProUGUI>().text);
        Assert.True(Engine.Click(setting.transform.Find("root/Content/HotkeyRoot/ResetBtn").gameObject));
        Assert.Equal(KeyCode.Tab, map[HotkeyType.Travel.ToString()]);
        CloseSetting(setting);
        Dump();
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
    }

    internal static PanelSetting OpenSetting()
    {
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(BootedGame.Panel<PanelMain>(), "OptionBtn").gameObject));
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(BootedGame.Panel<PanelOption>(), "SettingBtn").gameObject));
        Engine.RunFrames(1);
        var setting = BootedGame.Panel<PanelSetting>();
        Assert.NotNull(setting);
        setting.transform.Find("root/Content/Toggles/CommonToggle").GetComponent<Toggle>().isOn = false; // the hot key tab takes the group's toggle
        return setting;
    }

    internal static void CloseSetting(PanelSetting setting)
    {
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(setting, "CloseBtn").gameObject));
        Engine.RunFrames(1);
        Assert.Null(BootedGame.Panel<PanelSetting>());
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(BootedGame.Panel<PanelOption>(), "BackBtn").gameObject));
        Engine.RunFrames(1);
        Assert.Null(BootedGame.Panel<PanelOption>());
    }

    [Fact]
    public void TheMapOverviewMarksARegionOnClickAndWalksThereOnRightClick()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        Engine.RunFrames(30); // the map screen finishes the last move (a transfer home ends 0.2 s after its exits are laid out)
        var map = MapModel.Instance;
        string mapID = map.mUserData.LocationID, home = map.mUserData.RegionID;
        var overview = BootedGame.Panel<PanelMapOverview>();
        Assert.NotNull(overview);
        MapOverviewItem Item(string region) => overview.GetComponentsInChildren<MapOverviewItem>().First(i => i.MapID == mapID && i.RegionInfo.ID == region);
        // two regions away from the party
        string next = map.GetCurRegionInfo().ExitInfoList.First(e => e.LocationID == mapID).RegionID;
        string target = map.GetRegionInfo(mapID, next).ExitInfoList.Select(e => e.RegionID).FirstOrDefault(r => r != home && r != next) ?? next;
        Engine.ClearLog();
        // a click marks the region, a second click takes the mark off
        Assert.True(Engine.Click(Item(target).gameObject));
        Assert.True(map.IsTemporaryMarkedPosition(mapID, target));
        Assert.True(Engine.Click(Item(target).gameObject));
        Assert.False(map.IsTemporaryMarkedPosition(mapID, target));
        // a right click walks the party there step by step while time runs, and back the same way
        try
        {
            WalkByRightClick(Item(target), target);
            WalkByRightClick(Item(home), home);
        }
        finally
        {
            if (map.mUserData.RegionID != home) // the party is left where it was found
                WorldDataTests.WalkTo(mapID, home);
        }
        Dump();
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
    }

    internal static void WalkByRightClick(MapOverviewItem item, string region)
    {
        var map = MapModel.Instance;
        var time = TimeModel.Instance;
        float frame = Engine.FrameDeltaTime;
        var (stop, scale) = (time.TimeStop, time.PlayerTimeScale);
        try
        {
            Engine.FrameDeltaTime = 1f;
            time.PlayerTimeScale = 1;
            time.TimeStop = 0;
            item.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current) { button = UnityEngine.EventSystems.PointerEventData.InputButton.Right });
            Assert.True(Engine.RunUntil(() => map.mUserData.RegionID == region && !map.IsMoving, 600));
        }
        finally
        {
            (time.TimeStop, time.PlayerTimeScale) = (stop, scale);
            Engine.FrameDeltaTime = frame;
        }
    }

    [Fact]
    public void TheMapsCalendarButtonListsEachFestivalWithItsDateAndPlace()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        Engine.ClearLog();
        var mapPanel = BootedGame.Panel<PanelMap>();
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(mapPanel, "Calendar").gameObject));
        var calendar = BootedGame.Panel<PanelCalendar>();
        Assert.NotNull(calendar);
        var festivals = FestivalModel.Instance.mGameData.FestivalInfoMap.Values.ToList();
        Assert.Equal(festivals.Count, calendar.ItemList.Count);
        for (int i = 0; i < festivals.Count; i++)
        {
            string text = calendar.ItemList.GetItem(i).GetComponent<TextMeshProUGUI>().text;
            var f = festivals[i];
            Assert.Contains(f.GetName(), text);
            Assert.Contains("时间：" + TimeModel.Instance.GetFestivalDate(f.StartTime, f.Duration), text);
            Assert.Contains(MapModel.Instance.GetRegionInfo(f.MapID, f.RegionID).GetName(), text);
        }
        // the sunrise: every day at dawn
        Assert.Contains("时间：每日05:00~07:00", calendar.ItemList.GetItem(festivals.FindIndex(f => f.ID == 1)).GetComponent<TextMeshProUGUI>().text);
        // the island contest: the second season's first day
        Assert.StartsWith("夏季1日", TimeModel.Instance.GetFestivalDate(FestivalModel.Instance.mGameData.FestivalInfoMap[8].StartTime, 960));
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(calendar, "CloseBtn").gameObject));
        Assert.Null(BootedGame.Panel<PanelCalendar>());
        Dump();
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
    }

    /// <summary>The robe recipe's scroll, bought at the shopkeeper; the inventory's collect-all takes it into the school's recipes.</summary>
    internal static void CollectRobeRecipe()
    {
        ShopTests.Buy(("recipe_robe", 1));
        var inventory = UIManager.Instance.OpenUnique(PanelEnum.Inventory);
        Engine.RunFrames(1);
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(inventory, "AllCollectBtn").gameObject));
        UIManager.Instance.Close(inventory);
        Assert.True(RecipeModel.Instance.HasCollected("r_robe"));
    }

    [Fact]
    public void ACollectedRecipeScrollListsItsRecipeInTheRoomsProduceScreenWhereItIsPlanned()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var room = CraftTests.Room(BuildingType.TailorRoom, "6");
        var vault = ItemModel.Instance.Inventory[InventoryType.Vault];
        bool known = RecipeModel.Instance.HasCollected("r_robe");
        int scrolls = vault.GetItemAmount("recipe_robe");
        Engine.ClearLog();
        CollectRobeRecipe();
        Assert.Equal(known ? scrolls + 1 : scrolls, vault.GetItemAmount("recipe_robe")); // a known recipe's scroll stays
        // the tailor room's produce part lists the collected recipe; picking it plans one robe
        BuildingTests.OpenBuilding(room.ID);
        var panel = BootedGame.Panel<PanelTailorRoom>();
        Engine.RunFrames(1);
        SmithyTests.Tab(panel, "制作");
        var produce = panel.GetComponentInChildren<PanelProduce>(true);
        var tree = (TreeViewCustom)typeof(PanelProduce).GetField("m_RecipeTreeView", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(produce);
        IEnumerable<UIWidgets.TreeNode<ITreeViewCustomItem>> All(IEnumerable<UIWidgets.TreeNode<ITreeViewCustomItem>> nodes) =>
            nodes.SelectMany(n => new[] { n }.Concat(All((IEnumerable<UIWidgets.TreeNode<ITreeViewCustomItem>>)n.Nodes ?? Enumerable.Empty<UIWidgets.TreeNode<ITreeViewCustomItem>>())));
        var leaf = All(tree.Nodes).Single(n => n.Item is TreeViewCustomItem i && i.StringID == "r_robe");
        var data = ProduceModel.Instance.GetProduceData(room.ID);
        int planned = data.ProductList.Count;
        tree.SelectNode(leaf);
        Assert.Equal(planned + 1, data.ProductList.Count);
        var product = data.ProductList.Last();
        Assert.Equal("r_robe", product.RecipeID);
        // its row's + raises the planned amount, its cancel takes it off the plan
        Engine.RunFrames(1);
        var rows = (DynamicItemList)typeof(PanelProduce).GetField("m_ProductList", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(produce);
        var row = rows.GetItem(planned);
        int amount = product.PlannedAmount;
        Assert.True(Engine.Click(row.Find("IncreaseBtn").gameObject));
        Assert.Equal(amount + 1, product.PlannedAmount);
        Assert.True(Engine.Click(row.Find("CancelBtn").gameObject));
        Assert.Equal(planned, data.ProductList.Count);
        UIManager.Instance.Close(panel);
        Dump();
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
    }
}

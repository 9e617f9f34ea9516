using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

[Collection("Game")]
public class BuildingTests
{
    public BuildingTests(BootedGame game) { }

    public static void School() => NewGameSetup.EnsureSchoolConfirmed();

    /// <summary>Runs frames until the condition holds or maxFrames have passed. An autosave holds the world while its
    /// thread writes (wall-clock time, longer under load): its frames are not counted.</summary>
    public static bool RunUntilNotSaving(System.Func<bool> until, int maxFrames)
    {
        bool met = false;
        int frames = 0;
        Engine.RunUntil(() => (met = until()) || !UIManager.Instance.IsUniquePanelOpened(PanelEnum.AutoSave) && ++frames > maxFrames, maxFrames * 100);
        return met;
    }

    /// <summary>
    /// Lets game time run (the speed buttons' state) until the condition holds; a frame is a second
    /// (ten game minutes), or the given part of one. The robbers are answered as they come, unless the
    /// caller answers them itself.
    /// </summary>
    public static bool RunTime(System.Func<bool> until, int maxFrames, float frameSeconds = 1f, bool answerRobbers = true)
    {
        var time = TimeModel.Instance;
        float frame = Engine.FrameDeltaTime;
        var (stop, scale) = (time.TimeStop, time.PlayerTimeScale);
        try
        {
            Engine.FrameDeltaTime = frameSeconds;
            time.PlayerTimeScale = 1;
            time.TimeStop = 0;
            return RunUntilNotSaving(() =>
            {
                if (answerRobbers)
                    AnswerTheRobbers();
                return until();
            }, maxFrames);
        }
        finally
        {
            (time.TimeStop, time.PlayerTimeScale) = (stop, scale);
            Engine.FrameDeltaTime = frame;
        }
    }

    /// <summary>
    /// The robbers, hostile from a new game's start, come every five to ten days while time runs: a rumour, and
    /// two hours later their screen, which waits for the player's answer. He flees, which costs the school a tenth
    /// of its silver and nothing else here (no goods of the vault are worth their taking); defending is a whole
    /// battle (a picker, the preparation, which closes the open screens, the fight, its result) that stops the
    /// clock and hurts the defenders. The rumour and the notice of the loss are confirmed.
    /// </summary>
    static void AnswerTheRobbers()
    {
        var ui = UIManager.Instance; // asked for the screens by name: this runs every frame
        if (ui.IsUniquePanelOpened(PanelEnum.Invade))
            Engine.Click(NewGameSetup.ButtonNamed(ui.GetUniquePanel(PanelEnum.Invade), "EscapeBtn").gameObject);
        var texts = LocalizationManager.Instance;
        if (ui.IsUniquePanelOpened(PanelEnum.Prompt) && ui.GetUniquePanel(PanelEnum.Prompt) is var prompt
            && prompt.Container["Content"].TextMeshProUGUI.text is var text && (text == texts.GetText("717") || text == texts.GetText(ConstText.NoDefender)))
            Engine.Click(NewGameSetup.ButtonNamed(prompt, "YesBtn").gameObject);
    }

    /// <summary>
    /// Answers Yes to the prompt the last action queued. Prompts queue up, so notices that an earlier
    /// action or a world event queued (the tutorial guide's, a courtship's) are confirmed first, as a
    /// player does. A prompt ignores clicks for its first 0.2 s and a yes-only notice may close itself
    /// just before a click, so Yes is clicked until ours is answered. The answer may uncover the main screen,
    /// where an autosave that came due meanwhile starts: it holds the world while it writes, and is waited out.
    /// </summary>
    public static void AnswerYes()
    {
        var prompt = BootedGame.Panel<PanelPrompt>();
        Assert.NotNull(prompt);
        var queue = Prompts;
        var own = queue.Last();
        for (int i = 0; i < 20 && queue.Contains(own); i++)
        {
            Engine.RunFrames(30);
            Engine.Click(NewGameSetup.ButtonNamed(prompt, "YesBtn").gameObject);
        }
        Assert.DoesNotContain(own, queue);
        Engine.RunFrames(1);
        Assert.True(ScreenTests.NoSaveRunning());
    }

    /// <summary>The prompts asked and not yet answered (PanelPrompt's queue), the latest last.</summary>
    internal static System.Collections.Generic.Queue<PromptData> Prompts =>
        (System.Collections.Generic.Queue<PromptData>)typeof(PanelPrompt).GetField("mDataQueue", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);

    /// <summary>The open character choice: scrolled row by row until the character's row shows, which is ticked, then OK.</summary>
    internal static void SelectCharacter(int chrID)
    {
        var select = BootedGame.Panel<PanelSelectCharacter>();
        Assert.NotNull(select);
        var list = select.ChrItemList;
        Transform Row() => Enumerable.Range(0, list.Count).Select(list.GetItem)
            .FirstOrDefault(t => t.gameObject.activeSelf && t.GetComponentInChildren<UIChrItem>(true).ChrID == chrID);
        for (int i = 0; Row() == null && i < 50; i++)
        {
            list.LookatByIdx(i);
            Engine.RunFrames(1);
        }
        Assert.NotNull(Row());
        Assert.True(Engine.Click(Row().gameObject));
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(select, "OKBtn").gameObject));
    }

    /// <summary>Errors logged from the given classes (time running also ticks every other system).</summary>
    public static string[] ErrorsFrom(params string[] classes) =>
        Engine.GetLog().Where(e => (e.type == LogType.Error || e.type == LogType.Exception)
            && classes.Any(c => (e.message + e.stackTrace).Contains(c))).Select(e => e.message).ToArray();


    /// <summary>
    /// Opens a building's screen as the player does: the main screen's school button opens the school
    /// overview, and a click on the building's row opens its screen beside it; the overview's close
    /// button then puts the list away, leaving the building's screen open.
    /// </summary>
    internal static void OpenBuilding(int buildingID)
    {
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(BootedGame.Panel<PanelMain>(), "SchoolBtn").gameObject));
        Engine.RunFrames(1);
        var city = BootedGame.Panel<PanelMainCity>();
        Assert.NotNull(city);
        var rows = (System.Collections.Generic.Dictionary<int, TransformContainer>)typeof(PanelMainCity).GetField("mUIMap", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(city);
        Assert.True(Engine.Click(rows[buildingID].transform.gameObject));
        Engine.RunFrames(1);
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(city, "CloseBtn").gameObject));
        Engine.RunFrames(1);
    }

    /// <summary>
    /// The school's purse and vault pay for a building (a new school's 1000 silver and 100 wood). The tests share one
    /// school and build more than a new school can pay for: what the tests before have spent of it is given.
    /// </summary>
    static void Afford(BuildingInfo info)
    {
        int silver = info.Cost - ItemModel.Instance.GetMoney();
        if (silver > 0)
            ItemModel.Instance.AddMoney(silver, MsgShowType.None);
        foreach (var m in info.MaterialMap)
        {
            int lacking = m.Value - ItemModel.Instance.Inventory[InventoryType.Vault].GetItemAmount(m.Key);
            if (lacking > 0)
                ItemModel.Instance.Inventory.AddItem(InventoryType.Vault, m.Key, lacking);
        }
    }

    /// <summary>The school map button opens the small map; a click on a home region opens the region's menu.</summary>
    internal static PanelMapPopMenu RegionMenu(string regionID)
    {
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(BootedGame.Panel<PanelMain>(), "SchoolMapBtn").gameObject));
        Engine.RunFrames(2);
        var small = BootedGame.Panel<PanelSmallMap>();
        Assert.True(Engine.Click(small.GetComponentsInChildren<SmallMapUIItem>().First(i => i.MapID == MapModel.Instance.mGameData.HomeMapID && i.RegionID == regionID).gameObject));
        Engine.RunFrames(1);
        return BootedGame.Panel<PanelMapPopMenu>();
    }

    /// <summary>A home region the small map's menu offers Build in: a building region holding no school building or debris.</summary>
    internal static bool Free(string regionID)
    {
        var info = MapModel.Instance.GetRegionInfo(MapModel.Instance.mGameData.HomeMapID, regionID);
        return info.CheckAttributes(RegionAttributes.BuildingRegion) && info.EntityIDList.All(id => MapEntityModel.Instance.GetEntityData(id) is not { } e
            || !e.HasProperty(EntityProperty.SchoolBuilding) && !e.HasProperty(EntityProperty.Obstacle));
    }

    /// <summary>
    /// Hovers the building's row in the build list (a free home region's menu → Build), whose tooltip shows the
    /// building's detail, and returns the detail; LeaveBuildRow puts it all away.
    /// </summary>
    internal static PanelBuildingDetail HoverBuildRow(int infoID)
    {
        string region = MapModel.Instance.GetMapInfo(MapModel.Instance.mGameData.HomeMapID).RegionDataDict.Keys.First(Free);
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(RegionMenu(region), "BuildBtn").gameObject));
        Engine.RunFrames(1);
        string name = LocalizationManager.Instance.GetText(BuildingModel.Instance.GetBuildingInfoByID(infoID).NameID);
        var row = BootedGame.Panel<PanelSelectBuilding>().GetComponentsInChildren<ToolTip>().First(t => t.GetComponentsInChildren<TextMeshProUGUI>().Any(x => x.text == name));
        row.OnPointerEnter(new PointerEventData(EventSystem.current)); // shown even where the row can't be clicked (its needs unmet)
        Engine.RunFrames(1);
        return BootedGame.Panel<PanelBuildingDetail>();
    }

    /// <summary>The pointer leaves the hovered row, which closes the detail; the build list's backdrop closes the list
    /// and a right click the small map.</summary>
    internal static void LeaveBuildRow()
    {
        var list = BootedGame.Panel<PanelSelectBuilding>();
        list.GetComponentsInChildren<ToolTip>().First(t => t.IsShowing).OnPointerExit(new PointerEventData(EventSystem.current));
        Assert.Null(BootedGame.Panel<PanelBuildingDetail>());
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(list, "Button").gameObject));
        var small = BootedGame.Panel<PanelSmallMap>();
        Assert.True(Engine.RunUntil(() => small.Interactable, 60)); // a screen takes keys once it has faded in
        Engine.TapMouseButton(1);
        Engine.RunFrames(2);
        Assert.Null(BootedGame.Panel<PanelSmallMap>());
    }

    /// <summary>Places a building site of the given type in a free home region as a player does and returns it.</summary>
    public static BuildingData Place(int infoID, string regionID)
    {
        School();
        var model = BuildingModel.Instance;
        var info = model.GetBuildingInfoByID(infoID);
        string home = MapModel.Instance.mGameData.HomeMapID;
        Afford(info);
        // the region's menu on the small map offers Build, which lists the buildings
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(RegionMenu(regionID), "BuildBtn").gameObject));
        Engine.RunFrames(1);
        // the building's row, named by its text, places the site
        string name = LocalizationManager.Instance.GetText(info.NameID);
        var row = BootedGame.Panel<PanelSelectBuilding>().GetComponentsInChildren<Button>().First(b => b.GetComponentsInChildren<TextMeshProUGUI>().Any(t => t.text == name));
        Assert.True(row.interactable);
        Assert.True(Engine.Click(row.gameObject));
        Engine.RunFrames(1);
        UIManager.Instance.Close(BootedGame.Panel<PanelSmallMap>());
        var site = model.GetBuildingByRegionID(home, regionID);
        Assert.NotNull(site);
        Assert.Equal(infoID, site.InfoID);
        Assert.Equal((int)CityBuildStatus.Building, site.BuildStatus);
        return site;
    }

    /// <summary>Builds a building of the given type in a free home region as a player does and returns it finished.</summary>
    public static BuildingData Build(int infoID, string regionID)
    {
        var site = Place(infoID, regionID);
        // no one is sent by hand: the schedule sends an idle disciple to build, and time passes until the site is done
        Assert.True(RunTime(() => site.BuildStatus == (int)CityBuildStatus.Finished, 2000));
        return site;
    }

    [Fact]
    public void ABuildingIsPlacedBuiltAndDecorated()
    {
        School();
        Engine.ClearLog();
        var house = Build((int)BuildingType.House, "3");
        Assert.Empty(house.ChrList);
        Assert.Equal(house, BuildingModel.Instance.GetFinishedBuilding((int)BuildingType.House));
        Assert.Equal(house, BuildingModel.Instance.GetBuildingByRegionID(MapModel.Instance.mGameData.HomeMapID, "3"));

        // the building list's tooltip shows the count against the limit
        Assert.Equal("1/10", HoverBuildRow((int)BuildingType.House).MaxCountText.text);
        LeaveBuildRow();

        // the house opens with its decoration part; clicking a vault vase places it and adds its comfort
        int vases = ItemModel.Instance.Inventory[InventoryType.Vault].GetItemAmount("vase");
        ShopTests.Buy(("vase", 1)); // from the island's shopkeeper
        OpenBuilding(house.ID);
        var panel = BootedGame.Panel<PanelHouse>();
        Engine.RunFrames(1);
        SmithyTests.Tab(panel, "介绍"); // the owner stands in the 信息 tab, not over the house's 介绍
        Assert.False(panel.Container["OwnerNameText"].transform.gameObject.activeInHierarchy);
        Assert.False(panel.Container["PanelDecoration"].transform.gameObject.activeInHierarchy); // nor its decorations
        SmithyTests.Tab(panel, "信息"); // they stand in its 信息 tab (the house has no 设施 tab)
        int comfort = house.GetProperty(BuildingProperty.Comfort);
        var decoration = panel.Container["PanelDecoration"].GetComponent<PanelDecoration>();
        var vaultRows = (ItemList)typeof(PanelDecoration).GetField("m_VaultItemList", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(decoration);
        var vase = ItemModel.Instance.GetItemDataByID(ItemModel.Instance.Inventory[InventoryType.Vault].GetInventoryList((int)ItemType.Decoration).First());
        var vaseRow = Enumerable.Range(0, vaultRows.Count).Select(vaultRows.GetItem).First(t => t.gameObject.activeSelf && panel.Container[t]["Name"].TextMeshProUGUI.text == vase.GetName());
        Assert.True(Engine.Click(panel.Container[vaseRow]["button"].transform.gameObject));
        Assert.True(house.HasDecoration("vase"));
        Assert.Equal(comfort + 2, house.GetProperty(BuildingProperty.Comfort));
        Assert.Equal(vases, ItemModel.Instance.Inventory[InventoryType.Vault].GetItemAmount("vase"));
        // the placed slot's remove button takes it off, back to the vault
        var slots = (ItemList)typeof(PanelDecoration).GetField("m_DecorationItemList", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(decoration);
        Assert.True(Engine.Click(panel.Container[slots.GetItem(0)]["RemoveBtn"].transform.gameObject));
        Assert.Equal(vases + 1, ItemModel.Instance.Inventory[InventoryType.Vault].GetItemAmount("vase"));
        UIManager.Instance.Close(panel);

        // on the small map R starts a move: a click on the house, one on a free region, and the prompt asks 50 silver
        string home = MapModel.Instance.mGameData.HomeMapID, target = MapModel.Instance.GetMapInfo(home).RegionDataDict.Keys.First(Free);
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(BootedGame.Panel<PanelMain>(), "SchoolMapBtn").gameObject));
        var small = BootedGame.Panel<PanelSmallMap>();
        Assert.True(Engine.RunUntil(() => small.Interactable, 60));
        Engine.TapKey(KeyCode.R);
        Engine.RunFrames(1);
        SmallMapUIItem Item(string r) => small.GetComponentsInChildren<SmallMapUIItem>().First(i => i.MapID == home && i.RegionID == r);
        foreach (var (from, to) in new[] { ("3", target), (target, "3") }) // and back, leaving the school as found
        {
            int money = ItemModel.Instance.GetMoney();
            Assert.True(Engine.Click(Item(from).gameObject));
            Assert.True(Engine.Click(Item(to).gameObject));
            Engine.RunFrames(1);
            Assert.Equal($"移动{BuildingModel.Instance.GetBuildingInfoByID(house.InfoID).GetName()}需要花费50两，确定吗？", BootedGame.Panel<PanelPrompt>().Container["Content"].TextMeshProUGUI.text);
            AnswerYes();
            Assert.Equal(house, BuildingModel.Instance.GetBuildingByRegionID(home, to));
            Assert.Equal(money - 50, ItemModel.Instance.GetMoney());
            Assert.Equal(house.EntityID, Item(to).SelectedBuildingEntityID); // the map redrawn: the house is selectable where it stands
        }
        UIManager.Instance.Close(small);
        Assert.Empty(ErrorsFrom("Building", "HouseModel", "PanelHouse", "Decoration", "SmallMap"));
    }

    [Fact]
    public void CancellingASiteRefundsTheUnbuiltShare()
    {
        School();
        var model = BuildingModel.Instance;
        var info = model.GetBuildingInfoByID((int)BuildingType.Smithy);
        var site = Place(info.ID, "4");
        // the region's menu offers no second site there
        var menu = RegionMenu("4");
        Assert.False(NewGameSetup.ButtonNamed(menu, "BuildBtn").gameObject.activeSelf);
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(menu, "Button").gameObject)); // the menu's backdrop closes it
        UIManager.Instance.Close(BootedGame.Panel<PanelSmallMap>());
        // time passes until the site is half built; the construction panel's Cancel button refunds the unbuilt half
        Assert.True(RunTime(() => site.BuildProgress >= info.TotalProgress / 2, 4000, 0.05f)); // in short frames: a builder's second builds it all
        Assert.Equal((int)CityBuildStatus.Building, site.BuildStatus);
        int money = ItemModel.Instance.GetMoney();
        int refund = Mathf.CeilToInt(info.Cost * (1 - site.BuildProgress / (float)info.TotalProgress));
        var panel = UIManager.Instance.OpenUnique(PanelEnum.BuildingConstruction, site.ID);
        Engine.Click(NewGameSetup.ButtonNamed(panel, "CancelBtn").gameObject);
        Engine.RunFrames(1);
        Assert.Null(model.GetBuildingDataByID(site.ID));
        Assert.DoesNotContain(site.ID, model.mUserData.constructingBuildings);
        Assert.Equal(money + refund, ItemModel.Instance.GetMoney());
        Assert.Null(model.GetBuildingByRegionID(MapModel.Instance.mGameData.HomeMapID, "4"));
    }
}

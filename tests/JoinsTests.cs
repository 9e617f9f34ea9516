using System.IO;
using System.Linq;
using System.Threading;
using Custom.Distribution;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Parts that nothing joined: each is reached the way a player reaches it.</summary>
[Collection("Game")]
public class JoinsTests
{
    public JoinsTests(BootedGame game) { }

    [Fact]
    public void StopEndsARunningZipAndLeavesNoArchive()
    {
        string dir = Path.Combine(Engine.DataFolder, "zip-tests", "stop");
        if (Directory.Exists(dir)) Directory.Delete(dir, true);
        Directory.CreateDirectory(Path.Combine(dir, "src"));
        var bytes = new byte[1 << 16];
        new System.Random(1).NextBytes(bytes);
        for (int i = 0; i < 400; i++) File.WriteAllBytes(Path.Combine(dir, "src", i + ".bin"), bytes);
        bool? ok = null;
        var job = new ZipThread { UnZipDirectory = Path.Combine(dir, "src"), ZipFilePath = Path.Combine(dir, "data.zip"), Level = 9, OnFinish = r => ok = r };
        job.DoZipAsync();
        Assert.True(SpinWait.SpinUntil(() => job.CurCount > 0, 10000));
        job.Stop();
        Assert.False(ok); // the job ended unfinished before Stop returned
        Assert.False(job.IsRunning());
        Assert.False(File.Exists(job.ZipFilePath));
    }

    /// <summary>The recipe's row in the picker's tree is clicked; the picker closes on it.</summary>
    internal static void PickRecipe(string id)
    {
        var select = BootedGame.Panel<PanelSelectRecipe>();
        Assert.NotNull(select);
        ClickRecipe(select, id);
        Assert.Null(BootedGame.Panel<PanelSelectRecipe>());
    }

    /// <summary>The recipe's row in the screen's recipe tree is clicked (its category row first, which unfolds it).</summary>
    internal static void ClickRecipe(Component screen, string id)
    {
        UIWidgets.TreeViewComponentBase<ITreeViewCustomItem> Row(System.Func<UIWidgets.TreeNode<ITreeViewCustomItem>, bool> match) =>
            screen.GetComponentsInChildren<UIWidgets.TreeViewComponentBase<ITreeViewCustomItem>>().FirstOrDefault(c => c.Node != null && match(c.Node));
        bool IsRecipe(UIWidgets.TreeNode<ITreeViewCustomItem> n) => n.Item is TreeViewCustomItem item && item.StringID == id;
        Engine.RunFrames(1);
        if (Row(IsRecipe) == null)
        {
            Assert.True(Engine.Click(Row(n => n.Nodes != null && n.Nodes.Any(IsRecipe)).gameObject)); // the category unfolds
            Engine.RunFrames(1);
        }
        Assert.True(Engine.Click(Row(IsRecipe).gameObject));
    }

    [Fact]
    public void AOneTimeAndACyclicVatBrewUntilTheRiceRunsOut()
    {
        BuildingTests.School();
        MartialTests.ResearchBasic(); // the research that unlocks the wine recipe
        var room = CraftTests.Room(BuildingType.WineWorkshop, "18");
        var vault = ItemModel.Instance.Inventory[InventoryType.Vault]; // with the new game's rice
        int rice = vault.GetItemAmount("rice"), wine = vault.GetItemAmount("rice_wine");
        Assert.True(rice > 0);
        Engine.ClearLog();
        // two vats are clicked (a filled one's menu offers to replace its wine) and filled with rice wine; the second is made cyclic from its menu
        BuildingTests.OpenBuilding(room.ID);
        var panel = BootedGame.Panel<PanelWineWorkshop>();
        SmithyTests.Tab(panel, "酿酒");
        var vats = WineWorkshopModel.Instance.mUserData.WorkshopData.FieldDataList;
        for (int i = 0; i < 2; i++)
        {
            Assert.True(Engine.Click(panel.mFieldList.GetItem(i).gameObject));
            if (BootedGame.Panel<PanelPopupMenu>() is PanelPopupMenu menu)
                Assert.True(Engine.Click(menu.mItemList.GetItem(0).gameObject));
            PickRecipe("r_rice_wine");
        }
        Assert.True(Engine.Click(panel.mFieldList.GetItem(1).gameObject));
        Assert.True(Engine.Click(BootedGame.Panel<PanelPopupMenu>().mItemList.GetItem(2).gameObject));
        Assert.True(vats[1].Cyclic && !vats[0].Cyclic);
        // a disciple with only wine making on works both; the one-time vat stops after its bottle, the cyclic one brews on until the rice is gone
        int chrID = CharacterModel.Instance.GetPlayerChrIDList().First(id => id != CharacterModel.Instance.GetLeader().ID);
        SocialTests.ScheduleOnly(chrID, DispatchType.MakeWine);
        // once the one-time vat is done, its detail hovered right after the fermenting cyclic one's shows no time left to ferment (the other's stayed)
        Assert.True(BuildingTests.RunTime(() => vats[0].Wine.Status == (int)WineStatus.Idle && vats[1].Wine.Status == (int)WineStatus.InTheFermentation, 2000, 0.05f));
        var hover = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current);
        ToolTip Vat(int i) => panel.mFieldList.GetItem(i).GetComponentsInChildren<ToolTip>(true).First(t => t.name == "Background");
        Vat(1).OnPointerEnter(hover);
        Engine.RunFrames(1);
        Vat(1).OnPointerExit(hover);
        Vat(0).OnPointerEnter(hover);
        Engine.RunFrames(1);
        Assert.False(BootedGame.Panel<PanelWineDetail>().ProgressText.gameObject.activeInHierarchy);
        Vat(0).OnPointerExit(hover);
        var warning = panel.mFieldList.GetItem(1).Find("Warning").gameObject;
        Assert.True(BuildingTests.RunTime(() => warning.activeSelf, 20000));
        Assert.Equal(0, vault.GetItemAmount("rice"));
        Assert.Equal(wine + rice, vault.GetItemAmount("rice_wine"));
        Assert.Equal((int)WineStatus.Idle, vats[0].Wine.Status);
        UIManager.Instance.Close(panel);
        Assert.Empty(BuildingTests.ErrorsFrom("Wine", "Recipe"));
        SocialTests.ScheduleAll(chrID);
    }

    [Fact]
    public void ADiscipleSentToThePenaltyRoomShowsInARowThatForbidsFoodAndCancels()
    {
        BuildingTests.School();
        var room = CraftTests.Room(BuildingType.PenaltyRoom, "14");
        var chr = CharacterModel.Instance.GetChrByID(CharacterModel.Instance.GetPlayerChrIDList().Last(id => id != CharacterModel.Instance.GetLeader().ID));
        Engine.ClearLog();
        BuildingTests.OpenBuilding(room.ID);
        var panel = BootedGame.Panel<PanelPenaltyRoom>();
        SmithyTests.Tab(panel, "受罚弟子");
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(panel, "DispatchBtn").gameObject));
        BuildingTests.SelectCharacter(chr.ID);
        Assert.True(PenaltyRoomModel.Instance.TryGetPenaltyData(chr.ID, out var data));
        var row = panel.ChrItemList.GetItem(panel.ChrItemList.Count - 1);
        Assert.Equal(chr.GetGroupOrName(), row.Find("DetailBtn/Name").GetComponent<TMPro.TextMeshProUGUI>().text);
        row.Find("EatToggle").GetComponent<Toggle>().isOn = true;
        Assert.True(data.ForbidEat);
        Assert.True(Engine.Click(row.Find("CancelBtn").gameObject));
        Assert.False(PenaltyRoomModel.Instance.TryGetPenaltyData(chr.ID, out _));
        UIManager.Instance.Close(panel);
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
    }

    /// <summary>The leader spars with a disciple at home (his compete interaction) on auto battle and the result panel is closed; returns the disciple (not the one given).</summary>
    internal static Character Compete(int besides = -1)
    {
        var battle = BattleManager.Instance;
        var clock = TimeModel.Instance;
        var (timeScale, stop, speed, auto) = (Time.timeScale, clock.TimeStop, clock.PlayerTimeScale, battle.mAutoBattle);
        (Time.timeScale, clock.TimeStop, clock.PlayerTimeScale) = (1f, 0, 1);
        try
        {
            Character foe = BattleTests.Spar(besides);
            var prepare = BootedGame.Panel<PanelBattlePrepare>();
            prepare.GetComponentsInChildren<Toggle>(true).First(t => t.gameObject.name == "Toggle").isOn = true;
            Assert.True(Engine.Click(NewGameSetup.ButtonNamed(prepare, "PrepareDoneBtn").gameObject));
            Assert.True(Engine.RunUntil(() => battle.IsCurrentState<BattleStateOver>(), 20000));
            Assert.Contains(battle.GetBattleResult(), new[] { BattleResult.PlayerWin, BattleResult.PlayerLose });
            Engine.RunFrames(30);
            Assert.True(Engine.Click(NewGameSetup.ButtonNamed(BootedGame.Panel<PanelBattleOver>(), "CloseBtn").gameObject));
            Engine.RunFrames(2);
            return foe;
        }
        finally
        {
            battle.ForceToExit();
            (Time.timeScale, clock.TimeStop, clock.PlayerTimeScale, battle.mAutoBattle) = (timeScale, stop, speed, auto);
        }
    }

    [Fact]
    public void AWonAndALostBattleLeaveTheHurtSchoolMembersInjured()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var leader = CharacterModel.Instance.GetLeader();
        int Cut(Character chr) => chr.InjuryMap != null && chr.InjuryMap.TryGetValue("cut", out var injury) ? injury.Progress : 0;
        var before = CharacterModel.Instance.GetPlayerChrIDList().Select(CharacterModel.Instance.GetChrByID).ToDictionary(c => c.ID, Cut);
        Engine.ClearLog();
        // both sides of a spar are school members: the winner and the loser, each hurt by some forty of
        // the other's blows (more than a tenth of his health), come out of it cut
        var disciple = Compete();
        Assert.True(Cut(leader) > before[leader.ID]);
        Assert.True(Cut(disciple) > before[disciple.ID]);
        Assert.True(disciple.HasModifier("injured"));
        Assert.Empty(BuildingTests.ErrorsFrom("Battle", "Injur"));
    }

    [Fact]
    public void TheEditorMenusModButtonBringsBackTheHiddenModEditor()
    {
        var modEditor = ModEditorSetup.OpenModEditor();
        Assert.Null(ModManager.CurInEditMod);
        Engine.ClearLog();
        var main = ModEditorSetup.OpenEditorMenu(modEditor);
        Assert.False(modEditor.gameObject.activeSelf);
        Assert.True(Engine.Click(ModEditorSetup.ButtonWithText(main, "Mod").gameObject));
        Engine.RunFrames(2);
        Assert.Null(BootedGame.Panel<PanelEditorMain>());
        Assert.Same(modEditor, BootedGame.Panel<PanelModEditor>());
        Assert.True(modEditor.gameObject.activeInHierarchy);
        Assert.Empty(ModEditorSetup.JobErrors());
        ModEditorSetup.ToLogin();
    }

    /// <summary>A left click on the board at the point's intersection, as the engine delivers it to the board's mask.</summary>
    static void ClickPoint(PanelWeiqi board, int point)
    {
        var root = board.Container["StoneItemList"].rectTransform;
        float grid = root.rect.width / (WeiqiModel.Instance.GetKifu(1).Size - 1);
        Vector2 at = root.TransformPoint(new Vector3(WeiqiModel.Instance.GetPosX(point) * grid, WeiqiModel.Instance.GetPosY(point) * grid));
        var click = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current) { button = UnityEngine.EventSystems.PointerEventData.InputButton.Left, position = at, pressPosition = at };
        Assert.True(UnityEngine.EventSystems.ExecuteEvents.Execute(board.Container["BoardMask"].transform.gameObject, click, UnityEngine.EventSystems.ExecuteEvents.pointerClickHandler));
    }

    [Fact]
    public void TheXuanyuanHostsGoProblemEndsOnAWrongPointAndIsSolvedOnTheRightOne()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var weiqi = WeiqiModel.Instance;
        var host = MapEntityModel.Instance.mUserData.mEntityDataDict.Values.Single(e => e.InfoID == "xuanyuan_host");
        int right = weiqi.GetKifu(1).Answer[0];
        WorldDataTests.GoTo(host); // the party rides to the host (he travels between the cities)
        Engine.ClearLog();
        foreach (var (point, text) in new[] { (right + 1, 95031), (right, 95030) })
        {
            // the host's row on the map opens his detail, whose interaction list offers the go problem
            UIEntityData row = null;
            Assert.True(Engine.RunUntil(() => (row = BootedGame.Panel<PanelMap>().GetComponentsInChildren<UIEntityData>().FirstOrDefault(u => u.EntityID == host.ID)) != null, 300));
            Assert.True(Engine.Click(row.gameObject));
            var detail = BootedGame.Panel<PanelEntityDetail>();
            Assert.True(Engine.Click(detail.GetComponentsInChildren<UIInteraction>().Single(u => u.Type == UIInteractionType.Special && u.SpecialInteractionID == "weiqi").gameObject));
            var board = BootedGame.Panel<PanelWeiqi>();
            var exit = NewGameSetup.ButtonNamed(board, "ExitBtn").gameObject;
            Assert.False(exit.activeSelf);
            ClickPoint(board, point);
            Engine.RunFrames(2);
            Assert.True(exit.activeSelf); // the problem is over
            Assert.Equal(LocalizationManager.Instance.GetText(text), board.Container["RecordItemList"].ItemList.GetItem(0).GetComponentInChildren<Text>().text);
            Assert.True(Engine.Click(exit));
            UIManager.Instance.CloseUnique(PanelEnum.CharacterList);
            UIManager.Instance.CloseUnique(PanelEnum.EntityDetail);
        }
        Assert.True(weiqi.GetKifuFinish(1));
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
        WorldDataTests.GoHome();
    }
}

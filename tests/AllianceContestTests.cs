using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[Collection("Game")]
public class AllianceContestTests
{
    public AllianceContestTests(BootedGame game) { }

    /// <summary>The school's main hall (its screen lists the applicants at the gate and the families).</summary>
    static BuildingData MainHall() => CraftTests.Room(BuildingType.MainHall, "17");

    static PanelMainHall OpenMainHall(string tab)
    {
        var hall = MainHall();
        BuildingTests.OpenBuilding(hall.ID); // its row in the school overview
        Engine.RunFrames(3);
        var panel = BootedGame.Panel<PanelMainHall>();
        Assert.NotNull(panel);
        Assert.Equal("门派议事之所，可研究技艺。", panel.GetComponentInChildren<PanelBuildingRoot>(true).SummaryText.text); // its summary line
        SmithyTests.Tab(panel, tab);
        return panel;
    }

    /// <summary>The player turns the main hall's enrolment toggle on (if it is off), as its screen offers.</summary>
    static void TakeApplicants()
    {
        var panel = OpenMainHall("拜师弟子");
        var on = panel.GetComponentsInChildren<Toggle>(true).First(t => t.name == "OnToggle");
        if (!on.isOn)
            Assert.True(Engine.Click(on.gameObject));
        Assert.True(on.isOn);
        Close(panel);
    }

    static GameObject Portrait(PanelMainHall panel) =>
        panel.transform.Find("PanelBuildingRoot/bg/ContentRoot/EnrollRoot/EnrollDetailRoot/EnrollInfoRoot/EnrrolScrollView/Viewport/EnrollInfoRoot/ImageItem").GetComponentInChildren<Button>(true).gameObject;

    static void Close(PanelMainHall panel)
    {
        Engine.Click(panel.GetComponentInChildren<PanelBuildingRoot>(true).CloseBtn.gameObject);
        Engine.RunFrames(3);
        Assert.Null(BootedGame.Panel<PanelMainHall>());
    }

    /// <summary>A newcomer needs a free house (one per member): houses are built as a player builds them, in the
    /// home regions still free (first those that no other test builds on), until there is one.</summary>
    static List<BuildingData> FreeHouse()
    {
        var model = BuildingModel.Instance;
        string home = MapModel.Instance.mGameData.HomeMapID;
        var placed = new List<BuildingData>();
        foreach (var region in new[] { "19", "2", "16" }.Concat(MapModel.Instance.GetMapInfo(home).RegionDataDict.Keys).Distinct())
        {
            if (CharacterModel.Instance.GetPlayerChrAmount() < model.GetBuildingCount((int)BuildingType.House, CityBuildStatus.Finished))
                break;
            if (BuildingTests.Free(region))
                placed.Add(BuildingTests.Build((int)BuildingType.House, region));
        }
        return placed;
    }

    /// <summary>The houses placed for the test come down again (other tests count the houses).</summary>
    static void TakeDown(List<BuildingData> houses)
    {
        var model = BuildingModel.Instance;
        Assert.True(BuildingTests.RunTime(() => houses.All(h => !model.mUserData.constructingBuildings.Contains(h.ID)), 10));
        foreach (var house in houses)
            HouseModel.Instance.RemoveHouse(house.ID); // as the map menu's demolish does: the owner loses his house too
        Engine.RunFrames(2);
    }

    static readonly System.Reflection.FieldInfo ShownDialog = typeof(PanelDialog).GetField("CurData", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

    /// <summary>Runs game time until the dialog asking this question shows its buttons; other questions
    /// that came first (a disciple's courtship) are declined, one without buttons waits out its countdown.</summary>
    static PanelDialog Question(string dialogID) => CompetitionTests.RunGameTimeUntil(() =>
    {
        var open = BootedGame.Panel<PanelDialog>();
        if (open == null || open.ButtonList.Count == 0) return false;
        if (((DialogData)ShownDialog.GetValue(open)).DialogID == dialogID) return true;
        Engine.Click(open.ButtonList.GetItem(open.ButtonList.Count - 1).gameObject);
        return false;
    }, 400) ? BootedGame.Panel<PanelDialog>() : null;

    /// <summary>The leader's bout, as the battle prepare screen offers it: fought out in auto battle.</summary>
    static bool FightBout(List<Character> foes = null)
    {
        float timeScale = Time.timeScale;
        Time.timeScale = 1f; // bouts run on engine time
        try
        {
            bool prepared = false;
            return Engine.RunUntil(() =>
            {
                if (BootedGame.Panel<PanelBattlePrepare>() is { } prepare && (prepared = true))
                {
                    foes?.AddRange(BattleManager.Instance.GetBattleEnemies().Select(CharacterModel.Instance.GetChrByID).Except(foes).ToList());
                    prepare.GetComponentsInChildren<Toggle>(true).First(t => t.gameObject.name == "Toggle").isOn = true;
                    UnityEngine.Random.InitState(1); // the bout's draws the same whichever tests ran before (world time ran between bouts)
                    Engine.Click(NewGameSetup.ButtonNamed(prepare, "PrepareDoneBtn").gameObject);
                }
                if (BootedGame.Panel<PanelBattleOver>() is { } over && BattleManager.Instance.IsCurrentState<BattleStateOver>())
                    Engine.Click(NewGameSetup.ButtonNamed(over, "CloseBtn").gameObject);
                return prepared && BattleManager.Instance.BattleState == BattleState.Exited && BootedGame.Panel<PanelBattlePrepare>() == null;
            }, 20000);
        }
        finally { Time.timeScale = timeScale; }
    }

    /// <summary>The school waits (TimeModel.AddTime) until just before the given date of this year, or of the next
    /// when it has passed.</summary>
    static void WaitFor(GameDateTime date)
    {
        var time = TimeModel.Instance;
        int at = time.CalcTotalQuarters(date), now = time.TotalQuarters;
        if (now >= at) at += 120 * 4 * 24;
        time.AddTime(at - now - 1);
    }

    [Fact]
    public void TheMainHallShowsTheFamilyAndAGiftOfWhatItWantsRaisesTheRelation()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var alliances = AllianceModel.Instance;
        var family = alliances.GetAllianceData("family");
        Assert.Equal("vase", family.DemandItemInfoID); // the family asked for what it wants when the game began
        Assert.True(family.DemandItemAmount > 0);
        Assert.True(SchoolModel.Instance.TryGetAllianceRelation("family", out var relation));
        int before = relation.RelationValue, wanted = family.DemandItemAmount;
        var vault = ItemModel.Instance.Inventory[InventoryType.Vault];
        ShopTests.Buy(("vase", 1)); // from the island's shopkeeper
        int vases = vault.GetItemAmount("vase");

        Engine.ClearLog();
        var panel = OpenMainHall("江湖势力");
        Assert.Equal(alliances.GetAllianceInfo("family").GetDesc(), panel.mFamilyDescText.text); // the first family is shown
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(panel, "AllianceGiftBtn").gameObject));
        var gift = BootedGame.Panel<PanelAllianceGiftGiving>();
        Assert.NotNull(gift);
        Assert.Equal(1, gift.mSlider.value);
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(gift, "ConfirmBtn").gameObject));
        BuildingTests.AnswerYes();
        Assert.Null(BootedGame.Panel<PanelAllianceGiftGiving>());

        int gain = Mathf.CeilToInt(alliances.GetPresentBonus("vase", 1) * 0.5f); // a school below 500 prestige gives half
        Assert.Equal(before + gain, relation.RelationValue);
        Assert.Equal(vases - 1, vault.GetItemAmount("vase"));
        Assert.Equal(wanted - 1, family.DemandItemAmount);
        Assert.Contains($"[{before + gain}]", panel.mSelfRelationText.text);
        Close(panel);
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
    }

    [Fact]
    public void ApplicantsComeToTheGateEachDayAndTheMainHallTakesOneIn()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var school = SchoolModel.Instance;
        var chars = CharacterModel.Instance;
        Engine.ClearLog();
        var panel = OpenMainHall("拜师弟子");
        while (school.GetEnrollList().Count > 0) // earlier applicants are turned away
            Assert.True(Engine.Click(NewGameSetup.ButtonNamed(panel, "RejectBtn").gameObject));
        Assert.False(Engine.Click(Portrait(panel))); // with no applicant his portrait is hidden
        Assert.False(panel.mEnrollTitleText.gameObject.activeInHierarchy || Engine.Click(NewGameSetup.ButtonNamed(panel, "EnrollBtn").gameObject)); // and the last one's name and 收徒 (they stayed)
        Close(panel);
        TakeApplicants(); // with a finished main hall that takes applicants, they come each new day
        Assert.True(BuildingTests.RunTime(() => school.GetEnrollList().Count > 0, 400));
        var houses = FreeHouse();
        int applicant = school.GetEnrollList()[0];
        var entity = MapEntityModel.Instance.GetEntityByChrID(applicant);
        Assert.Equal((MapModel.Instance.mGameData.HomeMapID, "0"), (entity.LocationID, entity.RegionID)); // waiting at the gate
        Assert.False(WorldDataTests.OpenDetail(entity).Container["NoClothMask"].Active); // in his robe (was 他未着衣衫)
        UIManager.Instance.CloseUnique(PanelEnum.EntityDetail);
        Assert.Equal((AllianceModel.Instance.mGameData.IdleManAllianceID, true), (chars.GetChrByID(applicant).Alliance, chars.GetChrByID(applicant).GetRealAge() >= 14)); // a grown man of the idle men

        panel = OpenMainHall("拜师弟子");
        Assert.NotEmpty(chars.GetChrByID(applicant).GetName());
        Assert.Contains(chars.GetChrByID(applicant).GetName(), panel.mEnrollTitleText.text); // the first applicant is shown
        // his knowledge rows name every school knowledge with its level, 音律, 杂学 and 偷窃 among them
        var knowledge = Enumerable.Range(0, panel.mSkillList.Count).Select(panel.mSkillList.GetItem).Where(t => t.gameObject.activeSelf)
            .Select(t => t.GetComponentInChildren<TMPro.TextMeshProUGUI>(true).text).ToList();
        Assert.All(new[] { "音律", "杂学", "偷窃" }, name => Assert.Contains(knowledge, row => row.StartsWith(name + " ")));
        Assert.True(Engine.Click(Portrait(panel))); // his portrait opens his detail
        var detail = BootedGame.Panel<PanelCharacterDetailWithList>();
        Assert.All(detail.GetComponentsInChildren<UIPropertyItem>(true), r => Assert.Equal(applicant, r.ChrID));
        var basic = detail.GetComponentInChildren<CharacterUIBasicPanel>(true); // no disciple yet: his dismiss button is hidden on his page (was left showing)
        Assert.Contains(basic.transform.Find("BasicInfoRoot/ButtonRoot/DismissalBtn").GetComponentsInParent<CanvasGroup>(true).Intersect(basic.GetComponentsInChildren<CanvasGroup>(true)), g => g.alpha == 0 && !g.blocksRaycasts);
        Engine.Click(NewGameSetup.ButtonNamed(detail, "CloseBtn").gameObject);
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(panel, "EnrollBtn").gameObject));
        Assert.Contains(applicant, chars.GetPlayerChrIDList());
        Assert.Equal("player", chars.GetChrByID(applicant).Alliance); // now of the school
        Assert.DoesNotContain(applicant, school.GetEnrollList());
        Close(panel);
        // his robe, taken off in his equipment tab and clicked in the vault's list, goes back on (was 破损的布袍, 此物已损坏，无法装备。)
        var equip = SchoolLifeTests.Detail(applicant, 4).GetComponentInChildren<CharacterUIEquipPanel>();
        chars.GetChrByID(applicant).TryGetEquipItem((int)EquipmentPosition.Body, out var robe);
        Assert.True(Engine.Click(equip.EquipmentItemList.GetItem((int)EquipmentPosition.Body).Find("bg2").gameObject));
        Engine.RunFrames(2); // the vault's change is told once a frame
        Assert.True(Engine.Click(SmithyTests.GearRow(equip, robe).Find("button").gameObject));
        Assert.Equal(("布袍", robe.ID), (robe.GetName(), chars.GetChrByID(applicant).TryGetEquipItem((int)EquipmentPosition.Body, out var worn) ? worn.ID : -1));
        UIManager.Instance.Close(BootedGame.Panel<PanelCharacterDetailWithList>());
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
        TakeDown(houses);
    }

    [Fact]
    public void TheIslandContestIsHeldInItsFestivalAndEndsWithPrizesForTheSchool()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var contest = MartialCompeteModel.Instance;
        var festival = FestivalModel.Instance;
        Assert.True(festival.TryGetFestivalInfo(8, out var info));
        if (!festival.IsFestivalStarted(8))
            WaitFor(info.StartTime);
        Engine.ClearLog();
        Assert.True(CompetitionTests.RunGameTimeUntil(() => festival.IsFestivalStarted(8), 50));
        if (BootedGame.Panel<PanelPrompt>() != null)
            BuildingTests.AnswerYes(); // the contest's notice
        Assert.Equal(LunWuState.Started, contest.mUserData.State);
        Assert.Equal(3, contest.mUserData.CompetitorMap.Count); // the island's default entrants fill the field
        Assert.All(contest.mUserData.CompetitorMap.Values, c => Assert.Equal(info.MapID, MapEntityModel.Instance.GetEntityData(c.EntityID).LocationID));

        var host = MapEntityModel.Instance.GetEntityData(contest.mGameData.HostEntityID);
        WorldDataTests.GoTo(host); // the party rides to the host (he travels between the cities)
        var backpack = ItemModel.Instance.Inventory[InventoryType.Backpack];
        int salves = backpack.GetItemAmount(contest.mGameData.CommonPrizeID), prestige = SchoolModel.Instance.GetPrestige();
        int points = PointStoreModel.Instance.mUserData.PointMap.GetValueOrDefault(contest.mGameData.LunwuPointID);
        int bouts = 0;
        float timeScale = Time.timeScale;
        Time.timeScale = 1f; // bouts run on engine time
        WorldDataTests.InteractSpecial(host, "lunwu"); // the player asks the host to begin
        Assert.True(Engine.RunUntil(() =>
        {
            var talk = BootedGame.Panel<PanelQuestMessage>();
            if (talk != null) Engine.Click(talk.gameObject);
            if (BootedGame.Panel<PanelBattlePrepare>() is { } prepare) // the leader's bout: fought out in auto battle
            {
                prepare.GetComponentsInChildren<Toggle>(true).First(t => t.gameObject.name == "Toggle").isOn = true;
                Engine.Click(NewGameSetup.ButtonNamed(prepare, "PrepareDoneBtn").gameObject);
                bouts++;
            }
            if (BootedGame.Panel<PanelBattleOver>() is { } over && BattleManager.Instance.IsCurrentState<BattleStateOver>())
                Engine.Click(NewGameSetup.ButtonNamed(over, "CloseBtn").gameObject);
            return contest.mUserData.State == LunWuState.AllRoundEnd;
        }, 20000), $"bouts {bouts}");
        Time.timeScale = timeScale;
        Assert.True(bouts > 0); // the leader fought his bouts; the others' were judged
        var self = contest.mUserData.CompetitorMap[CharacterModel.Instance.mUserData.LeaderChrID];
        Assert.Equal(self.Rank == 1, contest.mUserData.WonFirstPrize);
        Assert.Equal(salves + Mathf.Clamp(self.Score + 1, 1, 5), backpack.GetItemAmount(contest.mGameData.CommonPrizeID));
        Assert.Equal(points + System.Math.Max(self.Score * 10, 2) + (self.Rank == 1 ? 10 : 0), PointStoreModel.Instance.mUserData.PointMap[contest.mGameData.LunwuPointID]);
        Assert.Equal(prestige + (self.Score + 1) * 20 + (self.Rank == 1 ? 100 : 0), SchoolModel.Instance.GetPrestige());

        var entrants = contest.mUserData.CompetitorMap.Values.Where(c => c.EntityID != null).Select(c => c.EntityID).ToArray();
        Assert.True(CompetitionTests.RunGameTimeUntil(() => contest.mUserData.State == LunWuState.NotStarted, 400)); // a day later the island is cleared
        Assert.All(entrants, id => Assert.Null(MapEntityModel.Instance.GetEntityData(id)));
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
        WorldDataTests.GoHome();
    }

    [Fact]
    public void AFamilysKnowledgeContestIsAcceptedAndTheDiscipleSentEarnsPrestige()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var alliances = AllianceModel.Instance;
        var data = alliances.mGameData;
        Engine.ClearLog();
        PanelDialog dialog = null; // game time runs until a family's challenge comes
        for (int i = 0; i < 30 && dialog == null; i++) dialog = Question(nameof(ConstText.AllianceSkillCompete));
        Assert.NotNull(dialog);
        Assert.Equal(2, dialog.ButtonList.Count);
        Assert.True(Engine.Click(dialog.ButtonList.GetItem(0).gameObject)); // yes
        int chrID = CharacterModel.Instance.GetPlayerChrIDList().First(id => id != CharacterModel.Instance.mUserData.LeaderChrID);
        BuildingTests.SelectCharacter(chrID);
        Assert.True(alliances.mUserData.CompeteDataMap.ContainsKey(chrID));
        int prestige = SchoolModel.Instance.GetPrestige(), money = 0;
        // a day's contest; the purse is read until it ends (robbers who come meanwhile take their share of it)
        Assert.True(CompetitionTests.RunGameTimeUntil(() =>
        {
            if (!alliances.mUserData.CompeteDataMap.ContainsKey(chrID))
                return true;
            money = ItemModel.Instance.GetMoney();
            return false;
        }, 400));
        int gained = SchoolModel.Instance.GetPrestige() - prestige;
        int rank = data.CompeteRewardPrestige.IndexOf(gained);
        Assert.True(rank >= 0, $"prestige +{gained}");
        Assert.Equal(money + data.CompeteReward[rank], ItemModel.Instance.GetMoney());
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
        for (int i = 0; i < 5 && BootedGame.Panel<PanelDialog>() is { } left && left.ButtonList.Count == 2; i++)
            Engine.Click(left.ButtonList.GetItem(1).gameObject); // questions that came meanwhile are declined
    }

    [Fact]
    public void AGiftNeedsTheWantedItemInTheVaultAndAWantedItemAtAll()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var family = AllianceModel.Instance.GetAllianceData("family");
        var vault = ItemModel.Instance.Inventory[InventoryType.Vault];
        string item = family.DemandItemInfoID;
        var text = Singleton<LocalizationManager>.Instance;
        var notes = new List<string>();
        System.Action<string> onNote = notes.Add;
        EventDispatcher.AddListener("Record.AddFloatText", onNote);
        var panel = OpenMainHall("江湖势力");
        try
        {
            // what the vault holds of the wanted item is given first; with none of it left, the gift button says so
            if (vault.GetItemAmount(item) > 0) GiveAll(panel);
            Assert.True(family.DemandItemAmount > 0);
            notes.Clear();
            Assert.True(Engine.Click(NewGameSetup.ButtonNamed(panel, "AllianceGiftBtn").gameObject));
            Assert.Equal(new[] { text.GetText("834") }, notes);
            // the rest is bought at the island's shopkeeper and given (again if the family asked anew meanwhile)
            for (int i = 0; i < 3 && family.DemandItemAmount > 0; i++)
            {
                Close(panel);
                ShopTests.BuyOnTheIsland(Enumerable.Repeat((item, 1), family.DemandItemAmount).ToArray()); // one row a vase
                WorldDataTests.RideHome();
                panel = OpenMainHall("江湖势力");
                GiveAll(panel);
            }
            // the family wants nothing now, and the gift button says that
            Assert.Equal(0, family.DemandItemAmount);
            notes.Clear();
            Assert.True(Engine.Click(NewGameSetup.ButtonNamed(panel, "AllianceGiftBtn").gameObject));
            Assert.Null(BootedGame.Panel<PanelAllianceGiftGiving>());
            Assert.Equal(new[] { text.GetText(ConstText.FamilyNoDemandItem) }, notes);
        }
        finally
        {
            EventDispatcher.RemoveListener("Record.AddFloatText", onNote);
            Close(panel);
        }
    }

    /// <summary>On the main hall's gift screen, all of the wanted item that the vault holds (up to what is wanted) is given.</summary>
    static void GiveAll(PanelMainHall panel)
    {
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(panel, "AllianceGiftBtn").gameObject));
        var gift = BootedGame.Panel<PanelAllianceGiftGiving>();
        Assert.NotNull(gift);
        gift.mSlider.value = gift.mSlider.maxValue;
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(gift, "ConfirmBtn").gameObject));
        BuildingTests.AnswerYes();
        Assert.Null(BootedGame.Panel<PanelAllianceGiftGiving>());
    }

    [Fact]
    public void WithoutAFreeHouseAnApplicantIsNotTakenInAndARejectedOneLeaves()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var school = SchoolModel.Instance;
        TakeApplicants();
        Assert.True(BuildingTests.RunTime(() => school.GetEnrollList().Count > 0, 400));
        Assert.True(CharacterModel.Instance.GetPlayerChrAmount() >= BuildingModel.Instance.GetBuildingCount((int)BuildingType.House, CityBuildStatus.Finished));
        int applicant = school.GetEnrollList()[0];
        var entity = MapEntityModel.Instance.GetEntityByChrID(applicant);
        var panel = OpenMainHall("拜师弟子");
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(panel, "EnrollBtn").gameObject));
        Assert.DoesNotContain(applicant, CharacterModel.Instance.GetPlayerChrIDList()); // no room for him
        Assert.Contains(applicant, school.GetEnrollList());
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(panel, "RejectBtn").gameObject));
        Assert.DoesNotContain(applicant, school.GetEnrollList());
        Close(panel);
        Assert.Null(MapEntityModel.Instance.GetEntityData(entity.ID)); // he left the gate
    }

    [Fact]
    public void AWudaoStoneOpensTheTowerWhoseFiveCushionBoutsClearAFloorAndTheGateLeadsOut()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var tower = WudaoModel.Instance;
        var data = tower.mGameData;
        var map = MapModel.Instance;
        var backpack = ItemModel.Instance.Inventory[InventoryType.Backpack];
        // the island's shopkeeper sells the stone; home, it goes from the vault into the backpack
        ShopTests.Buy((data.KeyID, 1));
        ItemTests.Pack(data.KeyID);
        int stones = backpack.GetItemAmount(data.KeyID);
        // the leader travels alone to the island, where the tower's stone stand is (a trap's poison, which nothing in a
        // new school cures, would keep the disciples abed, and the main hall's builders with them)
        WorldDataTests.TravelTo(data.EntranceMapID, "轩", id => id == CharacterModel.Instance.mUserData.LeaderChrID);
        WorldDataTests.WalkTo(data.EntranceMapID, data.EntranceRegionID);
        int points = PointStoreModel.Instance.mUserData.PointMap.GetValueOrDefault(data.PointID);
        Engine.ClearLog();
        WorldDataTests.InteractSpecial(MapEntityModel.Instance.GetEntityData("wudao_entrance"), "wudao_enter"); // the stone goes into the stand
        var floors = Question("wudao_start");
        Assert.Equal(2, floors.ButtonList.Count); // the first floor, or let it be
        UnityEngine.Random.InitState(1); // the floor's rooms, traps and what they spring the same whichever tests ran before
        Assert.True(Engine.Click(floors.ButtonList.GetItem(0).gameObject));
        Assert.True(Engine.RunUntil(() => map.mUserData.LocationID == data.MapID, 100), map.mUserData.LocationID); // the party enters the first floor
        Assert.Equal(0, tower.mUserData.CurrentStage);
        Assert.Equal(stones - 1, backpack.GetItemAmount(data.KeyID));
        var start = map.GetRegionInfo(data.MapID, map.GetMapInfo(data.MapID).StartRegionID);
        Assert.NotEmpty(start.ExitInfoList); // the floor's rooms open from the start room
        Assert.True(map.TryGetMapData(data.MapID, out MapData floor)); // the generated floor: each way between rooms leads back
        foreach (var room in floor.RegionDataDict.Values)
            foreach (var exit in room.ExitInfoList)
                Assert.Contains(floor.RegionDataDict[exit.RegionID].ExitInfoList, e => e.RegionID == room.ID && e.Direction == 7 - exit.Direction);
        Assert.Equal(5, tower.mUserData.CushionMap.Count);

        // each of the floor's five rooms: sitting on the cushion calls the room's foes, and the bout clears it
        foreach (var cushionID in tower.mUserData.CushionMap.Values.ToList())
        {
            var cushion = MapEntityModel.Instance.GetEntityData(cushionID);
            WorldDataTests.WalkTo(cushion);
            Assert.Equal("悟道塔第一层·演武间", BootedGame.Panel<PanelMap>().Container["Title"].TextMeshProUGUI.text); // the room is named
            WorldDataTests.InteractSpecial(cushion, "wudao_jingzuo");
            var foes = new List<Character>();
            Assert.True(FightBout(foes));
            // the room's fighter has talents to fight with (臂力, 根骨), not a blank man's 0s
            Assert.All(foes, f => Assert.True(f.GetCurrentValue(CharacterPropertyType.LvLi) > 0 && f.GetCurrentValue(CharacterPropertyType.GenGu) > 0));
            Assert.True(tower.IsStageOn());
        }
        Assert.Equal(5, tower.mUserData.FinishedCountInCurrentStage);
        Assert.Equal(points + 5 * data.WudaoEnemyInfos[0].Bonus, PointStoreModel.Instance.mUserData.PointMap[data.PointID]);

        // a chest in the floor's treasure rooms is opened
        var box = tower.mUserData.CreatedEntityIDList.Select(MapEntityModel.Instance.GetEntityData).First(e => e?.InfoID == data.BoxID);
        WorldDataTests.WalkTo(box);
        if (BootedGame.Panel<PanelPrompt>() != null)
            BuildingTests.AnswerYes(); // a trap in the room
        WorldDataTests.InteractSpecial(box, "wudao_box");
        Assert.True(box.GetTarget<EnvironmentObjData>().IsOn); // opened
        Assert.Equal("打开的宝箱", box.GetName()); // and still named
        // an opened chest's detail offers it no more
        Engine.RunFrames(2);
        Assert.True(Engine.Click(BootedGame.Panel<PanelMap>().GetComponentsInChildren<UIEntityData>().First(u => u.EntityID == box.ID).gameObject));
        var detail = BootedGame.Panel<PanelEntityDetail>();
        Assert.NotNull(detail);
        Assert.DoesNotContain(detail.GetComponentsInChildren<UIInteraction>(), u => u.Type == UIInteractionType.Special && u.SpecialInteractionID == "wudao_box");
        UIManager.Instance.CloseUnique(PanelEnum.EntityDetail);

        // the stair leads up to the next floor
        var stair = tower.mUserData.CreatedEntityIDList.Select(MapEntityModel.Instance.GetEntityData).First(e => e?.InfoID == data.StairID);
        WorldDataTests.WalkTo(stair);
        WorldDataTests.InteractSpecial(stair, "wudao_stair");
        BuildingTests.AnswerYes();
        Assert.Equal(1, tower.mUserData.CurrentStage);
        Assert.Equal(0, tower.mUserData.FinishedCountInCurrentStage);
        Assert.True(Engine.RunUntil(() => map.mUserData.RegionID == start.ID && !map.IsMoving, 300));

        // the gate in the start room sends the party out
        var gate = MapEntityModel.Instance.GetEntityData(tower.mUserData.CreatedEntityIDList.Last());
        WorldDataTests.InteractSpecial(gate, "wudao_leave");
        BuildingTests.AnswerYes();
        Assert.False(tower.IsStageOn());
        Assert.Equal((data.EntranceMapID, data.EntranceRegionID), (map.mUserData.LocationID, map.mUserData.RegionID));
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
        WorldDataTests.GoHome(); // by the island's cart driver
    }

    [Fact]
    public void TheWulinGatheringIsAnnouncedAndItsEightFamiliesFightItOutToAWinner()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var wulin = WulinCompetitionModel.Instance;
        var festival = FestivalModel.Instance;
        Engine.ClearLog();
        AskTheHostToBegin();
        Assert.Equal(8, wulin.mUserData.TeamDataMap.Count);
        Assert.All(wulin.mUserData.TeamDataMap.Values, team => Assert.Equal(5, team.Competitors.Count)); // a family's head and four of its fighters
        // with the world running, the rounds are told and watched (a school below the prestige to enter looks on)
        // until one family is left
        Assert.True(CompetitionTests.RunGameTimeUntil(GatheringGoesOn, 5000));
        string winner = wulin.mUserData.RankingList[0];
        Assert.True(AllianceModel.Instance.GetAllianceInfo(winner).IsFamily);
        Assert.Equal(3, wulin.mUserData.ScoreMap[winner]); // three bouts won: eight, four, two
        Assert.True(festival.mUserData.FestivalDataMap[7].Disabled);
        Assert.Contains(RecordModel.Instance.mUserData.RecordList, r => r.Text == AllianceModel.Instance.GetAllianceInfo(winner).GetName() + "在武林大会上夺魁。"); // the news goes round
        // four hours on the gathering breaks up: its fighters go, the host waits for the next
        Assert.True(CompetitionTests.RunGameTimeUntil(() => wulin.mUserData.State == WulinCompetitionModel.CompetitionState.NotStarted, 400));
        Assert.Empty(wulin.mUserData.TeamDataMap);
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
        WorldDataTests.GoHome(); // by the cart driver of the map the host was on
    }

    /// <summary>The gathering is announced (its notice answered) and its festival begins; the party goes to the host (he
    /// travels between the cities, his AI) and asks him to begin.</summary>
    static void AskTheHostToBegin()
    {
        var wulin = WulinCompetitionModel.Instance;
        var festival = FestivalModel.Instance;
        Assert.True(festival.TryGetFestivalInfo(7, out var info));
        WaitFor(wulin.mGameData.NoticeTime);
        Assert.True(CompetitionTests.RunGameTimeUntil(() => wulin.mUserData.Announced, 50)); // the gathering is announced
        BuildingTests.AnswerYes(); // its notice
        WaitFor(info.StartTime);
        Assert.True(CompetitionTests.RunGameTimeUntil(() => festival.IsFestivalStarted(7), 50));
        if (BootedGame.Panel<PanelPrompt>() != null)
            BuildingTests.AnswerYes(); // the festival's notice
        Assert.Equal(WulinCompetitionModel.CompetitionState.Ready, wulin.mUserData.State);
        var map = MapModel.Instance;
        var host = MapEntityModel.Instance.GetEntityData(wulin.mGameData.HostEntityID);
        WorldDataTests.TravelTo(host.LocationID, map.GetMapInfo(host.LocationID).GetName().Substring(0, 1));
        WorldDataTests.WalkTo(host);
        WorldDataTests.InteractSpecial(host, "wulin_start");
    }

    /// <summary>The gathering's screens as they come: a talk clicked on, the host's questions answered (watch on, the
    /// first stratagem; others declined), a prompt confirmed. True once it has ended.</summary>
    static bool GatheringGoesOn()
    {
        if (BootedGame.Panel<PanelQuestMessage>() is { } talk)
            Engine.Click(talk.gameObject);
        else if (BootedGame.Panel<PanelDialog>() is { } dialog && dialog.ButtonList.Count > 0)
            Engine.Click(dialog.ButtonList.GetItem(((DialogData)ShownDialog.GetValue(dialog)).DialogID.StartsWith("Competition_") ? 0 : dialog.ButtonList.Count - 1).gameObject);
        else if (BootedGame.Panel<PanelPrompt>() is { } prompt)
            Engine.Click(NewGameSetup.ButtonNamed(prompt, "YesBtn").gameObject);
        return WulinCompetitionModel.Instance.mUserData.State == WulinCompetitionModel.CompetitionState.CompetitionEnd && BootedGame.Panel<PanelQuestMessage>() == null;
    }

    /// <summary>The school enters the gathering (it has the prestige), fights its bout on the battle screen, whose
    /// surrender action (Q) is named, and surrenders; the gathering goes on to its end, the player strolling about at its
    /// pauses, where a wanderer (entity 58 or 59) challenges the school. Played in a new world of its
    /// own, so the shared one keeps its gathering and its draws.</summary>
    [Fact]
    public void ASchoolOfPrestigeEntersTheWulinGatheringAndSurrendersItsBoutWithQ() =>
        EditorSaveTests.SecondStart.Play(typeof(AllianceContestTests), nameof(SurrenderAtTheGathering));

    static void SurrenderAtTheGathering()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        // a new school can't earn the 1500 prestige to enter in a test's span: the player adds it by the debug menu, 1600,
        // so that after the 5% that the ignored challenger takes it still has the 1500 for the alliance's gift at the end
        AudioDebugTests.Run("增加声望");
        AudioDebugTests.EnterAmount(1600);
        Engine.ClearLog();
        AskTheHostToBegin();
        PanelBattlePrepare prepare = null; // the rounds go on until the school's bout
        Assert.True(CompetitionTests.RunGameTimeUntil(() => (prepare = BootedGame.Panel<PanelBattlePrepare>()) != null || GatheringGoesOn(), 5000));
        Assert.NotNull(prepare);
        Time.timeScale = 1f; // bouts run on engine time; the player fights this one himself
        prepare.GetComponentsInChildren<Toggle>(true).First(t => t.gameObject.name == "Toggle").isOn = false;
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(prepare, "PrepareDoneBtn").gameObject));
        var battle = BattleManager.Instance;
        Assert.True(Engine.RunUntil(() => BootedGame.Panel<PanelBattle>()?.Container["CommandRoot"].Active == true, 3000));
        var panel = BootedGame.Panel<PanelBattle>();
        var surrender = panel.Container[panel.CommonActionList.GetItem(panel.CommonActionList.Count - 1)]; // after S, W and H
        Assert.Equal(("Q", "投降"), (surrender["Key"].TextMeshProUGUI.text, surrender["NameText"].TextMeshProUGUI.text));
        Engine.TapKey(KeyCode.Q); // the leader surrenders: the battle record tells it, the result screen is titled so
        Assert.True(Engine.RunUntil(() => BootedGame.Panel<PanelBattleOver>() != null && battle.IsCurrentState<BattleStateOver>(), 600));
        Assert.Equal(CharacterModel.Instance.GetLeader().GetName() + "拱手认输。", panel.RecordItemList.GetItem(panel.RecordItemList.Count - 1).GetComponent<TMPro.TextMeshProUGUI>().text);
        Assert.Equal("投降", BootedGame.Panel<PanelBattleOver>().TitleText.text);
        Assert.True(Engine.RunUntil(() => // its close button, once it takes clicks, ends the battle
        {
            if (BootedGame.Panel<PanelBattleOver>() is { } shown) Engine.Click(NewGameSetup.ButtonNamed(shown, "CloseBtn").gameObject);
            return battle.BattleState == BattleState.Exited;
        }, 600));
        string challenger = null; // the family goes on, and the gathering to its end; at each pause the player strolls about
        Assert.True(CompetitionTests.RunGameTimeUntil(() => // (四处走走) until one who came to the gathering challenges the school
        {
            if (challenger == null && BootedGame.Panel<PanelDialog>() is { ButtonList.Count: > 0 } dialog
                && ((DialogData)ShownDialog.GetValue(dialog)).DialogID is ("Competition_WatchBattle" or "Competition_FreeRound" or "Competition_Challenge") and var id)
            {
                if (id == "Competition_Challenge") challenger = dialog.LeftNameText.text;
                Engine.Click(dialog.ButtonList.GetItem(dialog.ButtonList.Count - 1).gameObject); // the challenge is ignored (不予理会)
                return false;
            }
            return GatheringGoesOn();
        }, 5000));
        Assert.Contains(challenger, new[] { "游侠", "女侠" });
        // at its end the school's prestige (1500 or more) brings the alliance's gift (1724), taken (收下): with its tokens,
        // a 悟道丸 and a 玄灵丹 for each of the party
        var gift = Question("WulinCompetition_Gift");
        Assert.EndsWith("声望远播，武林盟特地送来一份贺礼。", ((DialogData)ShownDialog.GetValue(gift)).Content);
        Assert.True(Engine.Click(gift.ButtonList.GetItem(0).gameObject));
        var backpack = ItemModel.Instance.Inventory[InventoryType.Backpack];
        int party = MapModel.Instance.mUserData.DispatchedChrIDList.Count;
        Assert.Equal((party, party), (backpack.GetItemAmount("wudaowan"), backpack.GetItemAmount("xuanlingdan")));
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
    }

    [Fact]
    public void AGiftGivenToAnApplicantAtTheGateRaisesHisRegardForTheLeader()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var school = SchoolModel.Instance;
        // the vase is bought from the island's shopkeeper; home, it goes from the vault into the backpack
        ShopTests.Buy(("vase", 1));
        ItemTests.Pack("vase");
        var backpack = ItemModel.Instance.Inventory[InventoryType.Backpack];
        int vases = backpack.GetItemAmount("vase");
        TakeApplicants();
        Assert.True(BuildingTests.RunTime(() => school.GetEnrollList().Count > 0, 400));
        int applicant = school.GetEnrollList()[0];
        var map = MapModel.Instance;
        string location = map.mUserData.LocationID, region = map.mUserData.RegionID;
        WorldDataTests.WalkTo(MapEntityModel.Instance.GetEntityByChrID(applicant)); // the leader walks to him at the gate
        var regard = SocialContactModel.Instance.GetSocialData(applicant);
        int before = regard.GetImpression(CharacterModel.Instance.mUserData.LeaderChrID);
        Engine.ClearLog();
        WorldDataTests.Give(MapEntityModel.Instance.GetEntityByChrID(applicant), ItemModel.Instance.GetTempData("vase", 1));
        Assert.Null(BootedGame.Panel<PanelSelectBackpack>());
        Assert.Equal(vases - 1, backpack.GetItemAmount("vase")); // he took it
        Assert.True(regard.GetImpression(CharacterModel.Instance.mUserData.LeaderChrID) > before);
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
        WorldDataTests.WalkTo(location, region);
    }
}

using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>School life on the shipped data, as a player plays it from a new game.</summary>
[Collection("Game")]
public class SchoolLifeTests
{
    public SchoolLifeTests(BootedGame game) { }

    /// <summary>A disciple at home, idle or at the school's work.</summary>
    internal static int Disciple() => CharacterModel.Instance.GetPlayerChrIDList().Last(id => id != CharacterModel.Instance.GetLeader().ID
        && CharacterModel.Instance.GetChrByID(id).IsInSchool());

    /// <summary>The character list's row opens the disciple's detail on the given tab.</summary>
    internal static PanelCharacterDetailWithList Detail(int chrID, int tab)
    {
        Assert.True(Engine.Click(BootedGame.Panel<PanelCharacterList>().GetComponentsInChildren<UIChrItem>().First(r => r.ChrID == chrID).gameObject));
        Engine.RunFrames(2);
        var detail = BootedGame.Panel<PanelCharacterDetailWithList>();
        detail.CharacterDetailUI.TabToggleItemList.GetItem(tab).GetComponent<Toggle>().isOn = true;
        Engine.RunFrames(2);
        return detail;
    }

    [Fact]
    public void ARobeIsPutOnAndTakenOffInTheCharacterDetail()
    {
        BuildingTests.School();
        int chrID = Disciple();
        var chr = CharacterModel.Instance.GetChrByID(chrID);
        var vault = ItemModel.Instance.Inventory[InventoryType.Vault];
        ItemModel.Instance.Inventory.AddItem(InventoryType.Vault, "robe", 1); // a give: no seller on the island has robes (the tailor room sews them)
        Engine.ClearLog();
        // the equipment tab lists the vault's gear for a disciple in school; a click on the robe's row puts it on
        var detail = Detail(chrID, 4);
        var equip = detail.GetComponentInChildren<CharacterUIEquipPanel>();
        var list = equip.OptionalEquipmentItemList;
        var row = Enumerable.Range(0, list.DataCount).Select(i => list.GetItem(i)).First(t => t != null && list.TryGetData(t, out ItemData d) && d.InfoID == "robe");
        Assert.True(Engine.Click(row.Find("button").gameObject));
        Assert.True(chr.TryGetEquipItem((int)EquipmentPosition.Body, out var worn));
        Assert.Equal("robe", worn.InfoID);
        var gear = vault.GetInventoryList((int)ItemType.Equipment);
        Assert.DoesNotContain(worn.ID, gear);
        // a click on the worn robe's slot takes it off, back into the vault
        Assert.True(Engine.Click(equip.EquipmentItemList.GetItem((int)EquipmentPosition.Body).Find("bg2").gameObject));
        Assert.False(chr.TryGetEquipItem((int)EquipmentPosition.Body, out _));
        Assert.Contains(worn.ID, gear);
        UIManager.Instance.Close(detail);
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
    }

    /// <summary>The character's detail lists the modifier among its modifiers (by its short name).</summary>
    internal static void ShowsModifier(int chrID, string modifierID)
    {
        var detail = Detail(chrID, 0);
        var modifiers = detail.GetComponentsInChildren<ItemList>(true).First(l => l.name == "ModifierItemList");
        Assert.Contains(Enumerable.Range(0, modifiers.Count).Select(modifiers.GetItem), t => t.gameObject.activeSelf
            && t.Find("name").GetComponent<TextMeshProUGUI>().text == ModifierModel.Instance.GetModifierInfoByID(modifierID).GetShortName());
        UIManager.Instance.Close(detail);
    }

    /// <summary>The debug menu's 触发门派事件 has the next quarter roll the day's school event (a family's demand is declined):
    /// a disciple's sudden mood is told in the record and shows among his modifiers.</summary>
    [Fact]
    public void TheDebugMenusSchoolEventSetsADisciplesMood() => EditorSaveTests.SecondStart.Play(typeof(SchoolLifeTests), nameof(SchoolEvent)); // in a world of its own: a new school's disciples at home

    static void SchoolEvent()
    {
        BuildingTests.School();
        var records = RecordModel.Instance.mUserData.RecordList;
        string told = null;
        for (int i = 0; i < 40 && told == null; i++)
        {
            int had = records.Count;
            AudioDebugTests.Run("触发门派事件");
            BuildingTests.RunTime(() => false, 3);
            if (BootedGame.Panel<PanelDialog>() is { ButtonList.Count: > 0 } asked)
                Engine.Click(asked.ButtonList.GetItem(asked.ButtonList.Count - 1).gameObject);
            told = records.Skip(had).Select(r => r.Text).FirstOrDefault(t => t.EndsWith("近来心情低落。") || t.EndsWith("过得十分舒心。"));
        }
        Assert.NotNull(told);
        var chr = CharacterModel.Instance.GetPlayerChrIDList().Select(CharacterModel.Instance.GetChrByID).First(c => told.StartsWith(c.GetName()));
        ShowsModifier(chr.ID, told.EndsWith("低落。") ? "school-suddensad" : "school-suddenhappy");
    }

    /// <summary>The kitchen screen and its plan's row of the rice dish.</summary>
    static (PanelBase, Transform) DishRow(int kitchenID)
    {
        BuildingTests.OpenBuilding(kitchenID);
        var panel = BootedGame.Panel<PanelKitchen>();
        Engine.RunFrames(1);
        SmithyTests.Tab(panel, "烹饪");
        var rows = (DynamicItemList)typeof(PanelProduce).GetField("m_ProductList", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(panel.GetComponentInChildren<PanelProduce>(true));
        return (panel, rows.GetItem(ProduceModel.Instance.GetProduceData(kitchenID).ProductList.FindIndex(p => p.RecipeID == "r_rice_dish")));
    }

    /// <summary>The row's plan type dropdown opens, and its option with this label is picked.</summary>
    static void PickPlan(Transform row, string label)
    {
        var dropdown = row.Find("PlanTypeDropdown").gameObject;
        Assert.True(Engine.Click(dropdown));
        Assert.True(Engine.Click(dropdown.GetComponentsInChildren<Toggle>().Single(t => t.GetComponentInChildren<TextMeshProUGUI>().text == label).gameObject));
        Engine.RunFrames(1); // the list closes
    }

    /// <summary>The mood level modifier that the character's mood stands at (levels of 15000 from 20000 up).</summary>
    static string MoodLevel(Character chr) =>
        CharacterModel.Instance.mGameData.MoodsModifierList[Mathf.CeilToInt((Mathf.Clamp(chr.GetCurrentValue(CharacterPropertyType.Mood), 20000, 95000) - 20000f) / 15000f)];

    [Fact]
    public void OverTwoDaysTheKitchensDishesKeepTheSchoolFedAndAMealLiftsTheMood()
    {
        BuildingTests.School();
        var kitchen = CraftTests.Room(BuildingType.Kitchen, "5");
        var vault = ItemModel.Instance.Inventory[InventoryType.Vault];
        var produce = ProduceModel.Instance.GetProduceData(kitchen.ID);
        CraftTests.Plan(kitchen, "r_rice_dish");
        // the kitchen screen's row of the dish: its plan type 重复 hides the amount, 保持库存 shows it, set to five dishes:
        // a meal in store for each of the five at home, which tides them over a night when the cook sleeps
        var (panel, row) = DishRow(kitchen.ID);
        SmithyTests.Tab(panel, "介绍"); // the summary tab shows no worker count
        Assert.False(panel.Container["WorkerAmountText"].transform.gameObject.activeInHierarchy);
        SmithyTests.Tab(panel, "烹饪");
        var dish = produce.ProductList.Single(p => p.RecipeID == "r_rice_dish");
        PickPlan(row, "重复");
        Assert.Equal(ProducePlanType.Repeat, dish.PlanType);
        Assert.False(row.Find("InputRoot").gameObject.activeSelf);
        PickPlan(row, "保持库存");
        Assert.True(row.Find("InputRoot").gameObject.activeSelf);
        var amount = row.Find("InputField").GetComponent<TMP_InputField>();
        amount.text = "5";
        amount.onEndEdit.Invoke(amount.text);
        UIManager.Instance.Close(panel);
        Assert.Equal((ProducePlanType.Remain, 5), (dish.PlanType, dish.PlannedAmount));
        var school = CharacterModel.Instance.GetPlayerChrIDList().Select(CharacterModel.Instance.GetChrByID).Where(c => c.IsInSchool()).ToList();
        int hungry = CharacterModel.Instance.GetConstantValue(PlayerConstantProperty.HungerUseUpThreshold);
        int lack = CharacterModel.Instance.GetConstantValue(PlayerConstantProperty.StaminaLackThreshold);
        Engine.ClearLog();
        UnityEngine.Random.InitState(1); // the same draws whichever tests ran before (a cheap dish poisons one meal in ten)
        // two game days: the schedule sends a cook to the kitchen, and each one at home eats a dish from the store when hungry;
        // the waking day wears each one's stamina down until it goes to sleep, and it wakes rested
        int end = TimeModel.Instance.TotalMinutes + 2 * 24 * 60;
        var last = school.ToDictionary(c => c.ID, c => c.GetCurrentValue(CharacterPropertyType.Hunger));
        var meals = school.ToDictionary(c => c.ID, c => 0);
        var low = school.ToDictionary(c => c.ID, c => int.MaxValue); // the lowest hunger after a first meal
        int dishes = vault.GetItemAmount("rice_dish"), stock = 0; // the most dishes the cooks brought the vault to
        var asleep = school.ToDictionary(c => c.ID, c => c.IsSleeping());
        var nights = school.ToDictionary(c => c.ID, c => (fellAsleepAt: -1, wokeAt: -1)); // the stamina it fell asleep and woke at
        var ill = new System.Collections.Generic.HashSet<int>(); // ill before a first night: a cheap dish may poison (one meal in ten), the sick lie in bed, not tired
        Assert.True(BuildingTests.RunTime(() =>
        {
            if (vault.GetItemAmount("rice_dish") > dishes) stock = System.Math.Max(stock, vault.GetItemAmount("rice_dish"));
            dishes = vault.GetItemAmount("rice_dish");
            foreach (var chr in school)
            {
                int now = chr.GetCurrentValue(CharacterPropertyType.Hunger);
                if (now > last[chr.ID]) meals[chr.ID]++;
                else if (meals[chr.ID] > 0) low[chr.ID] = System.Math.Min(low[chr.ID], now);
                last[chr.ID] = now;
                if (chr.InjuryMap?.Count > 0 && nights[chr.ID].fellAsleepAt < 0) ill.Add(chr.ID);
                if (chr.IsSleeping() != asleep[chr.ID])
                {
                    asleep[chr.ID] = chr.IsSleeping();
                    int stamina = chr.GetCurrentValue(CharacterPropertyType.Stamina);
                    if (ill.Contains(chr.ID) || nights[chr.ID].wokeAt >= 0) continue; // its first night taken healthy is kept
                    if (asleep[chr.ID]) nights[chr.ID] = (stamina, -1);
                    else if (nights[chr.ID].fellAsleepAt >= 0) nights[chr.ID] = (nights[chr.ID].fellAsleepAt, stamina);
                }
            }
            return TimeModel.Instance.TotalMinutes >= end;
        }, 2 * 24 * 6 + 10));
        Assert.All(school, c => Assert.InRange(meals[c.ID], 2, 8)); // a few meals a day
        Assert.All(school, c => Assert.True(low[c.ID] >= hungry)); // none went hungry once fed
        // each disciple fell asleep once its stamina ran below the lack threshold, and slept until it was full
        var disciples = school.Where(c => c.ID != CharacterModel.Instance.GetLeader().ID && !ill.Contains(c.ID)).ToList();
        Assert.All(disciples, c => Assert.InRange(nights[c.ID].fellAsleepAt, 0, lack - 1));
        Assert.All(disciples.Where(c => nights[c.ID].wokeAt >= 0), c => Assert.Equal(c.GetMaxValue(CharacterPropertyType.Stamina), nights[c.ID].wokeAt));
        Assert.Contains(disciples, c => nights[c.ID].wokeAt >= 0);
        // a disciple's detail shows the meal's mood modifier, and the one of the mood level it stands at
        var fed = school.First(c => c.ID != CharacterModel.Instance.GetLeader().ID && c.HasModifier("meal0"));
        ShowsModifier(fed.ID, "meal0");
        ShowsModifier(fed.ID, MoodLevel(fed));
        Assert.Single(CharacterModel.Instance.mGameData.MoodsModifierList, fed.HasModifier); // one level at a time
        Assert.Equal(5, stock); // the cooks kept the vault at five dishes, no more
        // on 重复 the cooks go on cooking past that
        (panel, row) = DishRow(kitchen.ID);
        PickPlan(row, "重复");
        UIManager.Instance.Close(panel);
        dishes = vault.GetItemAmount("rice_dish");
        Assert.True(BuildingTests.RunTime(() =>
        {
            bool cooked = vault.GetItemAmount("rice_dish") > dishes;
            dishes = vault.GetItemAmount("rice_dish");
            return cooked && dishes > 5;
        }, 600));
        // a cook whose 烹饪 cell is clicked off on the schedule screen leaves the kitchen at the schedule's next check; on again after
        Assert.True(BuildingTests.RunTime(() => school.Any(c => SchoolModel.Instance.GetWorkData(c.ID).Schedule == DispatchType.Cooking), 600));
        var cook = school.First(c => SchoolModel.Instance.GetWorkData(c.ID).Schedule == DispatchType.Cooking);
        RoomTests.ClickScheduleCell(cook.ID, DispatchType.Cooking);
        Assert.True(BuildingTests.RunTime(() => SchoolModel.Instance.GetWorkData(cook.ID).Schedule != DispatchType.Cooking, 60));
        RoomTests.ClickScheduleCell(cook.ID, DispatchType.Cooking);
        (panel, row) = DishRow(kitchen.ID); // the plan's row is cancelled: later tests count their rice
        Assert.True(Engine.Click(row.Find("CancelBtn").gameObject));
        UIManager.Instance.Close(panel);
        Assert.DoesNotContain(dish, produce.ProductList);
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
    }

    [Fact]
    public void ADiscipleWhoMakesPoisonUntilSpentIsTiredAndSleepsItOff()
    {
        BuildingTests.School();
        var room = CraftTests.Room(BuildingType.PoisonRoom, "22");
        var chr = CharacterModel.Instance.GetChrByID(Disciple());
        int makes = chr.GetMaxValue(CharacterPropertyType.Stamina) / 5000 + 1;
        ShopTests.Buy(("snake_gall", makes), ("toad_skin", makes));
        var vault = ItemModel.Instance.Inventory[InventoryType.Vault];
        Engine.ClearLog();
        // the poison room's make-poison screen, worked by the disciple: each make takes 5000 stamina, until it has too little
        BuildingTests.OpenBuilding(room.ID);
        var roomPanel = BootedGame.Panel<PanelPoisonRoom>();
        SmithyTests.Tab(roomPanel, "炼毒");
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(roomPanel, "MakePoisonBtn").gameObject));
        var make = BootedGame.Panel<PanelMakePoison>();
        BuildingTests.SelectCharacter(chr.ID);
        for (int i = 0; i < 2; i++)
            make.ItemList.GetItem(i).GetComponent<Toggle>().isOn = true;
        int gall;
        do
        {
            gall = vault.GetItemAmount("snake_gall");
            Assert.True(Engine.Click(NewGameSetup.ButtonNamed(make, "MakeBtn").gameObject));
        }
        while (vault.GetItemAmount("snake_gall") < gall);
        Assert.InRange(chr.GetCurrentValue(CharacterPropertyType.Stamina), 0, 4999); // the last make was refused
        Assert.Equal(LocalizationManager.Instance.GetText("962"), BootedGame.Panel<PanelMessage>()?.Title.text); // a first make notes the effects it found
        for (PanelMessage note; (note = BootedGame.Panel<PanelMessage>()) != null;)
            Assert.True(Engine.Click(NewGameSetup.ButtonNamed(note, "CloseBtn").gameObject));
        UIManager.Instance.Close(make);
        UIManager.Instance.Close(roomPanel);
        // spent, the disciple is tired (its detail shows it); with game time it goes to sleep and wakes rested, tired no more
        Assert.True(chr.HasModifier("tired"));
        ShowsModifier(chr.ID, "tired");
        Assert.True(BuildingTests.RunTime(() => chr.IsSleeping(), 10));
        Assert.True(BuildingTests.RunTime(() => !chr.IsSleeping(), 200));
        Assert.Equal(chr.GetMaxValue(CharacterPropertyType.Stamina), chr.GetCurrentValue(CharacterPropertyType.Stamina));
        Assert.False(chr.HasModifier("tired"));
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
    }

    /// <summary>With the school's training room built, the disciple whom the schedule sends there to train.</summary>
    static Character Trainee()
    {
        BuildingTests.School();
        CraftTests.Room(BuildingType.TrainingRoom, "11");
        Engine.ClearLog();
        Character chr = null;
        Assert.True(BuildingTests.RunTime(() => (chr = CharacterModel.Instance.GetPlayerChrIDList().Select(CharacterModel.Instance.GetChrByID)
            .FirstOrDefault(c => SchoolModel.Instance.GetWorkData(c.ID).Dispatch == DispatchType.Train)) != null, 600));
        return chr;
    }

    /// <summary>The value the character's detail shows in the property's row (the rows refresh once a second).</summary>
    internal static int Shown(int chrID, CharacterPropertyType property)
    {
        var detail = Detail(chrID, 0);
        Engine.RunFrames(70);
        int shown = int.Parse(detail.GetComponentsInChildren<UIPropertyItem>(true).First(r => r.ChrProperty == property).Text.text);
        UIManager.Instance.Close(detail);
        return shown;
    }

    [Fact]
    public void ADiscipleTrainsABasicSkillInTheTrainingRoom()
    {
        // the schedule picks a basic skill a disciple with nothing else to do can train and sends it to the training room:
        // the first one, the inner art
        var chr = Trainee();
        var skill = chr.GetMartialSkillDataByID(chr.GetTrainingMartialID());
        Assert.Equal("basic0", skill.ID);
        int level = skill.Lvl;
        int hp = Shown(chr.ID, CharacterPropertyType.HP);
        Assert.True(BuildingTests.RunTime(() => skill.Lvl > level, 3000)); // where the skill rises
        int raised = Shown(chr.ID, CharacterPropertyType.HP); // and his 气血 with it
        Assert.True(raised > hp, $"气血 {hp} at level {level}, {raised} at {skill.Lvl}");
        Assert.Equal(CharacterStatUtility.Instance.CalcManaCost(chr), chr.GetCurrentValue(CharacterPropertyType.BaseManaCost)); // and the mana cost his moves spend (was stale)
        // and practised in the detail's training tab: the practice list, on the tab of his attack skill (the basic art of
        // the sword he holds), picks it, and Practice spends potential on it; his 攻击 rises with its level
        var basic = chr.GetBasicMartialSkillByType(chr.GetAtkMartialSkillType());
        (level, float potential, int attack) = (basic.Lvl, chr.Potential, Shown(chr.ID, CharacterPropertyType.Atk));
        var detail = Detail(chr.ID, 3);
        Assert.True(Engine.Click(detail.GetComponentsInChildren<Button>(true).First(b => b.name == "MartialBtn" && b.transform.parent.name == "PracticeRoot").gameObject));
        var pick = BootedGame.Panel<PanelCharacterMartialList>();
        pick.GetComponentsInChildren<ItemList>().First(l => l.name == "TypeToggles").GetItem(MartialSkillModel.Instance.GetSkillInfoByID(basic.ID).TypeList[0]).GetComponent<Toggle>().isOn = true;
        Engine.RunFrames(2);
        Assert.True(Engine.Click(pick.GetComponentsInChildren<TextMeshProUGUI>().First(t => t.name == "Name" && t.text.Contains(MartialSkillModel.Instance.GetSkillInfoByID(basic.ID).GetName())).gameObject));
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(pick, "OKBtn").gameObject));
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(detail, "PracticeBtn").gameObject));
        Assert.True(basic.Lvl > level);
        Assert.True(chr.Potential < potential);
        // the record counts the levels gained, not the potential spent
        Assert.Equal($"{chr.GetName()}的<color=#FFFFFF>基本剑法</color>提升了{basic.Lvl - level}级，现为{basic.Lvl}级。", CharacterInteractionTests.Records().Last());
        // another disciple chosen in the detail's list has picked nothing to practise: the button shows nothing, not the last one's
        RoomTests.Choose(detail, CharacterModel.Instance.GetChrByID(CharacterModel.Instance.GetPlayerChrIDList().First(id => id != chr.ID)));
        Assert.All(detail.GetComponentInChildren<CharacterUITrainPanel>().transform.Find("PracticeRoot/MartialBtn").GetComponentsInChildren<TextMeshProUGUI>(), t => Assert.Equal("", t.text));
        UIManager.Instance.Close(detail);
        raised = Shown(chr.ID, CharacterPropertyType.Atk);
        Assert.True(raised > attack, $"攻击 {attack} at level {level}, {raised} at {basic.Lvl}");
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
    }

    /// <summary>The detail's basic tab names the character's work.</summary>
    static string WorkShown(int chrID)
    {
        var detail = Detail(chrID, 0);
        string work = detail.GetComponentInChildren<CharacterUIBasicPanel>().transform.Find("BasicInfoRoot/Dispatch/Value").GetComponent<TextMeshProUGUI>().text;
        UIManager.Instance.Close(detail);
        return work;
    }

    /// <summary>A new school on 宗师, the hardest difficulty, from the create-school screen; its disciples.
    /// The difficulties are one choice: the one clicked alone is ticked and picked, and clicking it again keeps it.</summary>
    static System.Collections.Generic.List<int> HardestSchool()
    {
        var create = NewGameSetup.ToCreateSchool();
        var ticks = Enumerable.Range(0, 4).Select(i => create.LevelList.GetItem(i).GetComponent<Toggle>()).ToList();
        foreach (int level in new[] { 1, 2, 0, 0, 3 })
        {
            Assert.True(Engine.Click(ticks[level].gameObject));
            Assert.Equal(new[] { level }, Enumerable.Range(0, 4).Where(i => ticks[i].isOn));
            Assert.Equal((GameDifficulty)level, SchoolModel.Instance.mUserData.Difficulty);
        }
        NewGameSetup.EnsureSchoolConfirmed();
        Assert.Equal(GameDifficulty.Master, SchoolModel.Instance.mUserData.Difficulty);
        var model = CharacterModel.Instance;
        return model.GetPlayerChrIDList().Where(id => id != model.GetLeader().ID).ToList();
    }

    /// <summary>Time runs until one of the disciples at home, hungry and homeless, falls into a bad mood and strikes (his detail says so).</summary>
    static Character FirstToStrike(System.Collections.Generic.IEnumerable<int> home)
    {
        Character striker = null;
        var chrs = home.Select(CharacterModel.Instance.GetChrByID).ToList();
        Assert.True(BuildingTests.RunTime(() => (striker = chrs.FirstOrDefault(c => SchoolModel.Instance.GetWorkData(c.ID).Dispatch == DispatchType.Strike)) != null, 3 * 144));
        Assert.True(striker.GetCurrentValue(CharacterPropertyType.Mood) <= CharacterModel.Instance.GetConstantValue(PlayerConstantProperty.MoodBadThreshold));
        Assert.Equal(LocalizationManager.Instance.GetText("97262"), WorkShown(striker.ID));
        return striker;
    }

    [Fact]
    public void OnTheHardestDifficultyUnhappyDisciplesStrikeThenQuitAndTheOnesLeftPanic()
    {
        try
        {
            // one disciple goes along to the island with the leader; one of the ones at home strikes
            var disciples = HardestSchool();
            var model = CharacterModel.Instance;
            int companion = disciples[0];
            SchoolModel.Instance.ChangePrestige(100, MsgShowType.None); // a new school has none to lose: 100, as the debug menu's 增加声望 adds it
            WorldDataTests.TravelTo("xuanyuandao", "轩", id => id == companion);
            Engine.ClearLog();
            var striker = FirstToStrike(disciples.Skip(1));
            // the tips panel counts them in low mood (心情)
            var lowMood = BootedGame.Panel<PanelTips>().GetComponentsInChildren<UITipItem>().First(t => t.TipType == (int)TipType.ChrLowLoyalty);
            Assert.Matches("^\\d+名弟子心情低落$", lowMood.GetComponentsInChildren<TextMeshProUGUI>().First(t => t.name == "Content").text);
            // after the hardest difficulty's strike days (a day's strike, less the hours slept or back at work) they betray
            // the school, told by a prompt and a record, and the disciple left panics (恐慌), as the school's record says
            Assert.True(BuildingTests.RunTime(() => !model.GetPlayerChrIDList().Contains(striker.ID), 6 * 144));
            // he stays in the world as one of its idle men (their alliance lists him)
            Assert.Contains(MapEntityModel.Instance.GetEntityByChrID(striker.ID).ID, AllianceModel.Instance.GetIdleManAllianceData()?.RandomEntityIDList ?? new());
            string betrayal = LocalizationManager.Instance.FormatTextID(ConstText.BetrayMessage, striker.GetName());
            var prompts = BuildingTests.Prompts;
            Assert.NotNull(BootedGame.Panel<PanelPrompt>());
            Assert.Contains(prompts, p => p.Content == betrayal);
            Assert.Contains(betrayal, CharacterInteractionTests.Records());
            Assert.Contains("门派声望减少30。", CharacterInteractionTests.Records()); // 3% of the prestige, 30 at least (it read 3)
            Assert.Contains(LocalizationManager.Instance.GetText("309"), CharacterInteractionTests.Records());
            ShowsModifier(companion, "panicky");
            Assert.Empty(BootedGame.Errors(Engine.GetLog()));
        }
        finally { NewGameSetup.ToTitle(); } // later tests found a new school of their own
    }

    [Fact]
    public void OnTheHardestDifficultyAStrikerGivenAHouseEndsHisStrike()
    {
        try
        {
            // a house is built (with the new school's own silver and wood), no one its owner yet; a disciple strikes
            var disciples = HardestSchool();
            Engine.ClearLog();
            var house = BuildingTests.Build((int)BuildingType.House, "3");
            var striker = FirstToStrike(disciples);
            // he is made the house's owner on its screen: no longer homeless, his mood rises above the line
            BuildingTests.OpenBuilding(house.ID);
            SmithyTests.Tab(BootedGame.Panel<PanelHouse>(), "信息");
            Assert.True(Engine.Click(NewGameSetup.ButtonNamed(BootedGame.Panel<PanelHouse>(), "SetOwnerBtn").gameObject));
            BuildingTests.SelectCharacter(striker.ID);
            UIManager.Instance.Close(BootedGame.Panel<PanelHouse>());
            float rebel = striker.playerData.RebelValue;
            Assert.True(rebel > 0);
            // the schedule ends his strike once his mood is above the line (a passing grief, such as a rejected courtship, first
            // wears off), and his will to leave falls
            Assert.True(BuildingTests.RunTime(() => SchoolModel.Instance.GetWorkData(striker.ID) is { Dispatch: not DispatchType.Strike, Schedule: not DispatchType.Strike }, 2 * 144));
            Assert.True(striker.GetCurrentValue(CharacterPropertyType.Mood) > CharacterModel.Instance.GetConstantValue(PlayerConstantProperty.MoodBadThreshold));
            Assert.True(BuildingTests.RunTime(() => striker.playerData.RebelValue < rebel, 144));
            Assert.NotEqual(LocalizationManager.Instance.GetText("97262"), WorkShown(striker.ID));
            Assert.Empty(BootedGame.Errors(Engine.GetLog()));
        }
        finally { NewGameSetup.ToTitle(); }
    }

    [Fact]
    public void ATraineesStressRisesAtWorkHeTakesPersonalTimeAndTrainsAgainOnceRested()
    {
        // the schedule sends a disciple to train; there his stress rises until it is full, and he goes off work
        var chr = Trainee();
        var work = SchoolModel.Instance.GetWorkData(chr.ID);
        Assert.True(BuildingTests.RunTime(() => work.OffWork, 200));
        Assert.Equal(chr.GetMaxValue(CharacterPropertyType.Stress), chr.GetCurrentValue(CharacterPropertyType.Stress));
        // the schedule lets him go: his detail shows his personal time
        Assert.True(BuildingTests.RunTime(() => work.Dispatch == DispatchType.None, 5));
        Assert.Equal(LocalizationManager.Instance.GetText(ConstText.PersonalTime), WorkShown(chr.ID));
        // off work (asleep too) his stress falls; at 0 he is rested, and the schedule sends him back to train
        Assert.True(BuildingTests.RunTime(() => !work.OffWork, 200));
        Assert.Equal(0, chr.GetCurrentValue(CharacterPropertyType.Stress));
        Assert.True(BuildingTests.RunTime(() => work.Dispatch == DispatchType.Train, 200));
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
    }
}

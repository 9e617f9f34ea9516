using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Paths of the jobs through a character's item tab and a mod's editors, played from a new game.</summary>
[Collection("Game")]
public class LeftoverTests
{
    public LeftoverTests(BootedGame game) { }

    internal static void Pick(PanelBase pick, string martialID)
    {
        string name = MartialSkillModel.Instance.GetSkillInfoByID(martialID).GetName();
        Assert.True(Engine.Click(pick.GetComponentsInChildren<TextMeshProUGUI>().First(t => t.name == "Name" && t.text.Contains(name)).gameObject));
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(pick, "OKBtn").gameObject));
    }

    /// <summary>
    /// The character's detail, opened on its item tab at home. Where the school hasn't the fist manual yet, one is
    /// bought from the island's shopkeeper first (it goes to the vault on the way home) and collected from the tab's menu.
    /// </summary>
    internal static PanelCharacterDetailWithList CollectChangquan(int chrID)
    {
        bool collected = MartialSkillModel.Instance.HasCollectMartial("changquan");
        if (!collected)
            ShopTests.Buy(("manual_changquan", 1));
        WorldDataTests.GoHome();
        var detail = SchoolLifeTests.Detail(chrID, 5);
        if (!collected)
        {
            NewGameDataTests.RightClick(NewGameDataTests.Row(detail.GetComponentInChildren<CharacterUIPropPanel>(), "manual_changquan").Find("button").gameObject);
            NewGameDataTests.ClickMenuEntry("1037"); // Collect
            Assert.True(MartialSkillModel.Instance.HasCollectMartial("changquan"));
        }
        return detail;
    }

    [Fact]
    public void ADiscipleLearnsACollectedManualsSkillAndSetsItInTheMartialTab()
    {
        BuildingTests.School();
        var chr = CharacterModel.Instance.GetPlayerChrIDList().Select(CharacterModel.Instance.GetChrByID)
            .Last(c => c.ID != CharacterModel.Instance.GetLeader().ID && c.IsInSchool() && !c.MartialSkills.ContainsKey("changquan"));
        Engine.ClearLog();
        // the manual, bought, is collected from the item tab's menu
        var detail = CollectChangquan(chr.ID);
        // the training tab's learn button lists the collected skills the disciple doesn't know
        detail.CharacterDetailUI.TabToggleItemList.GetItem(3).GetComponent<Toggle>().isOn = true;
        Engine.RunFrames(2);
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(detail, "LearnMartialBtn").gameObject));
        Pick(BootedGame.Panel<PanelSelectMartialList>(), "changquan");
        Assert.True(chr.MartialSkills.ContainsKey("changquan"));
        // the martial tab's slot of its kind picks it from the known skills
        detail.CharacterDetailUI.TabToggleItemList.GetItem(1).GetComponent<Toggle>().isOn = true;
        Engine.RunFrames(2);
        var martial = detail.GetComponentInChildren<CharacterUIMartialPanel>();
        int type = MartialSkillModel.Instance.GetSkillInfoByID("changquan").TypeList[0];
        Assert.True(Engine.Click(martial.mMartialSkillItemList.GetItem(type).Find("MainMartial").gameObject));
        Pick(BootedGame.Panel<PanelCharacterMartialList>(), "changquan");
        Assert.Equal("changquan", chr.GetEquipedMartialSkillByType(type)?.ID);
        // hovered, the slot shows 长拳's detail, where its move 冲拳 reads its 内力 cost (was 无)
        var tip = martial.mMartialSkillItemList.GetItem(type).Find("MainMartial").GetComponentInChildren<ToolTip>();
        tip.OnPointerEnter(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
        Engine.RunFrames(2);
        var move = BootedGame.Panel<PanelMartialDetail>().GetComponentsInChildren<TextMeshProUGUI>().First(t => t.name == "Name" && t.text == "冲拳").transform.parent;
        Assert.Matches(@"^\d+$", move.GetComponentsInChildren<TextMeshProUGUI>(true).First(t => t.name == "MP").text);
        tip.OnPointerExit(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
        UIManager.Instance.Close(detail);
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
    }

    [Fact]
    public void AHungryDiscipleIsFedADishFromTheirItemMenu()
    {
        BuildingTests.School();
        var chr = CharacterModel.Instance.GetChrByID(CharacterModel.Instance.GetPlayerChrIDList()[1]);
        var vault = ItemModel.Instance.Inventory[InventoryType.Vault];
        Engine.ClearLog();
        // time passes until the disciple is hungry; then a dish from the vault is used on it
        Assert.True(BuildingTests.RunTime(() => chr.GetCurrentValue(CharacterPropertyType.Hunger) < chr.GetMaxValue(CharacterPropertyType.Hunger), 3000));
        ItemModel.Instance.Inventory.AddItem(InventoryType.Vault, "rice_dish", 1); // a give: no seller sells dishes; the kitchen cooks them in its own test (CraftTests)
        int dishes = vault.GetItemAmount("rice_dish"), hunger = chr.GetCurrentValue(CharacterPropertyType.Hunger);
        var detail = SchoolLifeTests.Detail(chr.ID, 5);
        NewGameDataTests.Use(detail, "rice_dish");
        Assert.True(chr.GetCurrentValue(CharacterPropertyType.Hunger) > hunger);
        Assert.Equal(dishes - 1, vault.GetItemAmount("rice_dish"));
        // its 进食 tab's food slots are empty yet: they show no clear button (a click on one threw, removing a food the list hasn't)
        detail.CharacterDetailUI.TabToggleItemList.GetItem(8).GetComponent<UnityEngine.UI.Toggle>().isOn = true;
        Engine.RunFrames(2);
        Assert.DoesNotContain(detail.GetComponentsInChildren<UnityEngine.UI.Button>(), b => b.name == "ClearBtn");
        UIManager.Instance.Close(detail);
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
    }

    /// <summary>The mod's editor (its button) adds the entry (its add button, the ID) and saves it (its save button).</summary>
    static void MakeInMod<T>(string editorButton, string addButton, string saveButton, string id) where T : PanelBase
    {
        var editor = EditorPickerTests.OpenEditor<T>(editorButton);
        Assert.True(Engine.Click(ModEditorSetup.ButtonWithText(editor, addButton).gameObject));
        JobGapsBTests.EnterString(id);
        Assert.True(Engine.Click(ModEditorSetup.ButtonWithText(editor, saveButton).gameObject));
        UIManager.Instance.Close(editor);
    }

    [Fact]
    public void AKnowledgeAndAPoisonMadeInTheModsEditorsAreInANewGameWithTheMod()
    {
        MakeInMod<PanelEditorKnowledge>("知识", "新建", "保存当前", "rites");
        MakeInMod<PanelEditorPoisonEffect>("毒性", "添加", "保存", "toxin");
        string rites = Custom.Util.CheckInfoID("rites", ModEditorSetup.TestModID), toxin = Custom.Util.CheckInfoID("toxin", ModEditorSetup.TestModID);
        // the mod saved, and ticked in the Login's mod list, starts a new game with its knowledge and poison effect
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(BootedGame.Panel<PanelModEditor>(), "SaveModBtn").gameObject));
        Assert.True(Engine.RunUntil(() => BootedGame.Panel<PanelAutoSave>() == null, 600, 2));
        var modList = ModTests.OpenModList(ModEditorSetup.ToLogin());
        Assert.Null(KnowledgeModel.Instance.GetKnowledgeInfoByID(rites));
        Assert.True(Engine.Click(modList.GetComponentsInChildren<Toggle>().Single(t => t.name == "EnableToggle").gameObject));
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(modList, "ConfirmBtn").gameObject));
        Assert.True(Engine.RunUntil(() => GameTempValue.SaveFileLoaded && GlobalManager.CurProgress >= GlobalManager.MaxProgress, 3000, 2));
        Engine.RunFrames(5);
        NewGameSetup.EnsureSchoolConfirmed();
        Assert.Equal(ModEditorSetup.TestModID, KnowledgeModel.Instance.GetKnowledgeInfoByID(rites).ModID);
        Assert.Equal(ModEditorSetup.TestModID, PoisonModel.Instance.GetPoisonEffect(toxin).ModID);
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
        // later new games start without the mod
        modList = ModTests.OpenModList(ModEditorSetup.ToLogin());
        Assert.True(Engine.Click(modList.GetComponentsInChildren<Toggle>().Single(t => t.name == "EnableToggle").gameObject));
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(modList, "CloseBtn").gameObject));
    }
}

using System.IO;
using System.Linq;
using BehaviorDesigner.Runtime;
using Custom.Distribution;
using UIWidgets;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

/// <summary>Sub-purposes of the jobs that no other test drives: events, the disciples' tree, the character editor, a mod's language data, formatting.</summary>
[Collection("Game")]
public class JobGapsBTests
{
    readonly ITestOutputHelper output;
    public JobGapsBTests(BootedGame game, ITestOutputHelper output) { this.output = output; }

    void Dump() { foreach (var e in Engine.GetLog().Where(e => e.type == LogType.Error || e.type == LogType.Exception)) output.WriteLine(e.message + "\n" + e.stackTrace); }

    internal static void EnterString(string text)
    {
        var editor = BootedGame.Panel<PanelEditorString>();
        Assert.NotNull(editor);
        editor.mInputField.text = text;
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(editor, "OKBtn").gameObject));
        Engine.RunFrames(2);
    }

    // Another editor kind than items, and a mod's language data written out: the
    // character editor makes a character, names it and saves it with its text into the mod project.
    [Fact]
    public void TheCharacterEditorSavesANewNamedCharacterAndItsTextIntoTheModProject()
    {
        var modEditor = ModEditorSetup.OpenTestMod();
        Engine.ClearLog();
        Assert.True(Engine.Click(ModEditorSetup.ButtonWithText(modEditor, "角色").gameObject));
        Engine.RunFrames(2);
        var editor = BootedGame.Panel<PanelEditorCharacter>();
        Assert.NotNull(editor);

        Assert.True(Engine.Click(ModEditorSetup.ButtonWithText(editor, "新建角色").gameObject));
        EnterString("hermit");
        string id = Custom.Util.CheckInfoID("hermit", ModEditorSetup.TestModID);
        var info = CharacterModel.Instance.GetChrInfoByID(id);
        Assert.NotNull(info);
        Assert.Equal(ModEditorSetup.TestModID, info.ModID);
        string folder = ModManager.ModIdToEditorFolder(ModEditorSetup.TestModID);
        Assert.True(File.Exists(Path.Combine(folder, "Character", "ChrInfo", id, id + ".json")));

        // The player picks it in the catalog tree, names it and saves the current character.
        var row = editor.CatalogTree.GetComponentsInChildren<TreeViewComponentBase<ITreeViewCustomItem>>(true)
            .First(c => c.Node?.Item is TreeViewCustomItem item && item.StringID == id);
        Assert.True(Engine.Click(row.gameObject));
        Assert.Same(info, CharacterModel.Instance.GetChrInfoByID(((TreeViewCustomItem)editor.CatalogTree.SelectedNode.Item).StringID));
        // its page's property rows read the new template's rolled talents: 臂力, 身法, 根骨 and 悟性, 13 to 30 each, 80 in all
        int[] talents = new[] { "臂力", "身法", "根骨", "悟性" }.Select(name => int.Parse(editor.GetComponentsInChildren<TMPro.TextMeshProUGUI>(true)
            .First(t => t.name == "LabelText" && t.text == name).transform.parent.GetComponentsInChildren<UnityEngine.UI.InputField>(true).First(f => f.name == "ValueInputField").text)).ToArray();
        Assert.True(talents.Sum() == 80 && talents.All(v => v >= 13 && v <= 30), string.Join(",", talents));
        Assert.True(Engine.Click(FindDeep(editor.transform, "NameRoot").Find("EditBtn").gameObject));
        EnterString("青松隐士");
        Assert.Equal("青松隐士", info.GetName());
        Assert.True(Engine.Click(ModEditorSetup.ButtonWithText(editor, "保存当前").gameObject));

        var saved = Singleton<DataManager>.Instance.Load<CharacterInfo>("Character/ChrInfo/" + id + "/" + id, DataType.ModProject, null, ModEditorSetup.TestModID);
        Assert.Equal(id, saved.ID);
        var text = LocalizationManager.Instance.LoadLanguageData((int)LocalizationType.Character, id, DataType.ModProject, ModEditorSetup.TestModID);
        Assert.Equal("青松隐士", text.Map["Name"]);

        // Deleting it (asked first) takes it out of the game data and the mod project again.
        Assert.True(Engine.Click(ModEditorSetup.ButtonWithText(editor, "删除角色").gameObject));
        ModEditorSetup.AnswerPrompt("YesBtn");
        Assert.Null(CharacterModel.Instance.GetChrInfoByID(id));
        Assert.False(File.Exists(Path.Combine(folder, "Character", "ChrInfo", id, id + ".json")));
        Dump();
        Assert.Empty(ModEditorSetup.JobErrors());

        UIManager.Instance.Close(editor);
        ModEditorSetup.ToLogin();
    }

    // Events: a switched-on trigger waits on the event "building of type 8 (house) done";
    // a disciple finishes building a house and the trigger runs its action.
    [Fact]
    public void ATriggerWaitingOnAHouseBeingDoneRunsItsActionWhenADiscipleFinishesOne()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        Engine.ClearLog();
        var triggers = TriggerModel.Instance;
        const string id = "HouseDone.Trigger", key = "HouseDone.result";
        var trigger = triggers.CreateTrigger(id, 0);
        trigger.mEvents.Add(TriggerTests.Function("{\"FuncType\":\"SpecificBuildingDone\",\"ArgList\":[{\"fields\":[1,0,0],\"value\":" + (int)BuildingType.House + "}]}"));
        trigger.mActions.Add(TriggerTests.Function("{\"FuncType\":\"CacheGlobalObj\",\"ArgList\":[{\"fields\":[3,0,0],\"value\":\"" + key + "\"},{\"fields\":[1,1,0],\"value\":42}]}"));
        // and two dialog lines, the leader's and then one told by no one, each with a button
        foreach (var line in new[] { "\"CreateDialogWithChrID\",\"ArgList\":[{\"fields\":[3,0,0],\"value\":\"HouseDone.said\"},{\"fields\":[3,1,0],\"value\":\"落成了\"},{\"fields\":[1,2,0],\"value\":" + CharacterModel.Instance.mUserData.LeaderChrID + "}]",
            "\"CreateDialog\",\"ArgList\":[{\"fields\":[3,0,0],\"value\":\"HouseDone.told\"},{\"fields\":[3,1,0],\"value\":\"众人散去\"}]" })
        {
            trigger.mActions.Add(TriggerTests.Function("{\"FuncType\":" + line + "}"));
            trigger.mActions.Add(TriggerTests.Function("{\"FuncType\":\"CreateDialogButtonForLastDialog\",\"ArgList\":[{\"fields\":[1,0,0],\"value\":0},{\"fields\":[3,1,0],\"value\":\"好\"}]}"));
        }
        BuildingData house = null;
        try
        {
            triggers.SetTriggerState(id, true, true); // as the action that switches a trigger on does
            Assert.True(triggers.IsTriggerEnabled(id));
            Assert.Null(triggers.GetCacheObj(key));
            house = BuildingTests.Build((int)BuildingType.House, "25");
            Assert.Equal(42, triggers.GetCacheObj(key));
            var dialog = BootedGame.Panel<PanelDialog>();
            Assert.Equal(CharacterModel.Instance.GetLeader().GetName(), dialog.LeftNameText.text);
            Assert.True(Engine.Click(dialog.ButtonList.GetItem(0).gameObject));
            Assert.Equal("众人散去", dialog.TitleText.text);
            Assert.False(dialog.LeftNameText.gameObject.activeInHierarchy, dialog.LeftNameText.text); // told by no one: no name (the leader's was left showing)
            Assert.True(Engine.Click(dialog.ButtonList.GetItem(0).gameObject));
            Dump();
            Assert.Empty(BootedGame.Errors(Engine.GetLog()));
        }
        finally
        {
            triggers.SetTriggerState(id, false, true);
            triggers.GetAllTriggers().Remove(id);
            triggers.RemoveCacheObj(key);
            if (house != null)
            {
                Assert.True(BuildingTests.RunTime(() => !BuildingModel.Instance.mUserData.constructingBuildings.Contains(house.ID), 10));
                BuildingModel.Instance.RemoveBuilding(house.ID);
            }
        }
    }

    // The disciples' tree (DAI*), ticked as MapEntityAIManager.LateGameUpdate ticks it: a
    // disciple whose interaction is not due strolls on to a neighbouring region and the record says
    // where (CharacterEntity.MoveTo); one whose interaction is due goes to the schoolmate they like
    // best (DAIActionChase), the record tells of it and of the answer, and the cooldown starts.
    [Fact]
    public void ADiscipleStrollsUntilTheirInteractionIsDueAndThenSeeksOutTheSchoolmateTheyLikeBest()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        // in the daytime, when schoolmates are up (asleep, nobody can be sought out)
        Assert.True(BuildingTests.RunTime(() => TimeModel.Instance.TotalMinutes % 1440 is >= 540 and < 1020, 3000));
        Assert.True(NewGameSetup.PlayThroughOverture()); // a talk that came up meanwhile is clicked through
        var chars = CharacterModel.Instance;
        var manager = Singleton<MapEntityAIManager>.Instance;
        var socials = SocialContactModel.Instance;
        var disciples = MapEntityModel.Instance.mUserData.mEntityDataDict.Values.OfType<CharacterEntity>().Where(e =>
            e.TargetID != chars.mUserData.LeaderChrID && manager.AIDataMap.TryGetValue(e.ID, out var d) && d.EntityAI.AIType == EntityAIType.Disciple).ToList();
        // Preferably one without a lover or a spouse yet who has a schoolmate to seek out (the game's own
        // courtship checks); the shared world's earlier courtships (the NPCs' too) may have paired everyone off.
        // Idle (one the schedule sent to work goes to its work instead).
        bool Idle(CharacterEntity e) => SchoolModel.Instance.GetWorkData(e.TargetID).Dispatch == DispatchType.None;
        var entity = disciples.FirstOrDefault(e => Idle(e) && socials.GetSocialData(e.TargetID) is { LoversCount: 0 } single && !single.HasMate() && disciples.Any(t =>
            socials.WantRelationshipWithOthers(t.GetTarget<Character>(), socials.GetSocialData(t.TargetID)) && t.CanBeWooed(e.GetTarget<Character>())));
        bool canSeek = entity != null;
        entity ??= disciples.First(Idle);
        var ai = manager.AIDataMap[entity.ID];
        var chr = chars.GetChrByID(entity.TargetID);
        var social = socials.GetSocialData(chr.ID);
        int now = TimeModel.Instance.TotalMinutes, cooldown = MapEntityAIModel.Instance.mGameData.InteractionCDTime;
        Assert.True(cooldown > 0);
        int wooLeader = social.GetTime(SocialTimeEnum.NextWooLeader);
        var records = RecordModel.Instance.mUserData.RecordList;
        var map = MapModel.Instance.mUserData;
        Engine.ClearLog();
        try
        {
            // Not due: from where the player stands it strolls to a neighbouring region.
            social.SetTime(SocialTimeEnum.NextInteraction, now + cooldown);
            entity.MoveTo(-1, map.LocationID, map.RegionID);
            var from = MapModel.Instance.GetRegionInfo(map.LocationID, map.RegionID);
            var last = records.LastOrDefault();
            ai.EntityAI.Running = true;
            BehaviorManager.instance.Tick(ai.AITree);
            Assert.Contains(from.ExitInfoList, x => x.RegionID == entity.RegionID && x.LocationID == entity.LocationID);
            string went = MapModel.Instance.GetRegionInfo(entity.LocationID, entity.RegionID).GetName();
            Assert.Contains(records.Skip(records.IndexOf(last) + 1), r => r.Text.StartsWith(chr.GetName() + "往") && r.Text.EndsWith("去了" + went + "。"));
            Assert.Equal(now + cooldown, social.GetTime(SocialTimeEnum.NextInteraction));

            if (canSeek)
            {
                // Due: it seeks out a schoolmate (not the leader now: that would ask the player).
                social.SetTime(SocialTimeEnum.NextInteraction, now);
                social.SetTime(SocialTimeEnum.NextWooLeader, now + 100000);
                last = records.Last();
                // the chase's records show only where the player is, so the schoolmates wait there; a due interaction draws
                // social or entertainment (MapEntityAI.DiscipleInteractionWeightMap), and with no garden the latter strolls on
                foreach (var d in disciples.Where(d => d != entity))
                    d.MoveTo(-1, map.LocationID, map.RegionID);
                // (the social actions are drawn in random order: while another one is drawn, the next interaction is made due again)
                for (int i = 0; i < 100 && !records.Skip(records.IndexOf(last) + 1).Any(r => r.Text.StartsWith(chr.GetName() + "去找")); i++)
                {
                    social.SetTime(SocialTimeEnum.NextInteraction, now);
                    BehaviorManager.instance.Tick(ai.AITree);
                }
                Assert.Equal(now + cooldown, social.GetTime(SocialTimeEnum.NextInteraction));
                var told = records.Skip(records.IndexOf(last) + 1).Select(r => r.Text).ToList(); // the chase, then its answer
                int chase = told.FindIndex(t => t.StartsWith(chr.GetName() + "去找"));
                Assert.True(chase >= 0, string.Join("|", told));
                Assert.Contains(told.Skip(chase + 1), t => t.EndsWith(chr.GetName() + "的心意。"));
            }
            Dump();
            Assert.Empty(BootedGame.Errors(Engine.GetLog()));
        }
        finally { social.SetTime(SocialTimeEnum.NextWooLeader, wooLeader); }
    }

    // Formatting: numbers in Chinese words (records of winnings, ages, dates), a unit per
    // place, one zero for a run of zeros, none at the end, and no leading one before ten.
    [Fact]
    public void NumbersAreWrittenInChineseWordsWithTheirPlaceUnits()
    {
        var loc = LocalizationManager.Instance;
        Assert.Equal("七", loc.GetChineseNumber(7));
        Assert.Equal("十二", loc.GetChineseNumber(12));
        Assert.Equal("二百五十", loc.GetChineseNumber(250));
        Assert.Equal("一千零五", loc.GetChineseNumber(1005));
        Assert.Equal("负三万六千", loc.GetChineseNumber(-36000));
    }

    static Transform FindDeep(Transform root, string name) =>
        root.GetComponentsInChildren<Transform>(true).First(t => t.name == name);
}
